/*
 * Shape of a threat update: a version string plus a list of entries, each naming a type and a
 * download path.
 */
using System;
using System.Collections.Generic;

namespace wsDnfService.Data
{
	public class ThreatUpdatePayload
	{
		public string Version { get; set; }
		public List<ThreatUpdateMetadata> MetadataCollection { get; set; }
	}
	public class ThreatUpdateMetadata
	{
		public string Type { get; set; }
		public string DownloadPath { get; set; }
	}
}
