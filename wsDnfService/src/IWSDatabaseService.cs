/*
 * Adds statistics and camera-access storage to the table contract; UpdateStatistics takes a flag
 * choosing the blocked-request counter, and an event carries statistics to subscribers.
 */
using Common.Data;
using System;
using System.Collections.Generic;

namespace wsDnfService
{
	public interface IWSDatabaseService : IDatabaseService
	{
		void SaveStatistics();
		void UpdateStatistics(bool isBlockedRequestCounter);
		StatisticsMetadata GetCurrentStatistics();
		List<StatisticsMetadata> GetStatistics();
		void RefreshStatistics();
		event EventHandler<StatisticsMetadata> StatisticsDataReceived;

		void SaveCameraAccessEntry(string process, string path);
		List<CameraAccessEntry> GetCameraAccessHistory();
	}
}
