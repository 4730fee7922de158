/*
 * Operations the service offers a client: connecting, threat updates, switching protection on and
 * off, account actions and reads of statistics, settings, account data and camera access history.
 * Protection and settings calls return a ServiceResult directly, while trial, activation,
 * deactivation and password changes return it as a task.
 */
using Common.Data;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace wsDnfService
{
	public interface IWSClientService
	{
		bool Connect();

		bool IsThreatUpdateAvailable();
		void UpdateThreats();

		ServiceResult StartProtection();
		ServiceResult StopProtection();

		Task<ServiceResult> StartTrial();
		Task<ServiceResult> Activate(string email, string password);
		Task<ServiceResult> Deactivate();
		Task<ServiceResult> ChangePassword(string email, string currentPassword, string newPassword);

		StatisticsMetadata GetCurrentStatistics();
		List<StatisticsMetadata> GetStatistics();
		ServiceResult SetSettings(string name, object value);
		SettingsMetadata GetSettings();
		AccountMetadata GetAccountInfo();

		List<CameraAccessEntry> GetCameraAccessHistory();
	}
}
