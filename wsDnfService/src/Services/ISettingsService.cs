/*
 * Named settings store: values are written as objects by name and read back through typed getters,
 * TryGetSettingBool returning a nullable bool; Current and GetSettings expose the whole set.
 */
using Common.Data;
using System;
using System.Collections.Generic;

namespace wsDnfService.Services
{
	public interface ISettingsService
	{
		void SetSetting(string name, object value);

		SettingsMetadata Current { get; }

		SettingsMetadata GetSettings();
		bool GetSettingBool(string name);
		bool? TryGetSettingBool(string name);
		DateTime GetSettingDateTime(string name);
		int GetSettingInt32(string name);
		long GetSettingInt64(string name);
		string GetSettingString(string name);
		List<string> GetSettingStringArray(string key);
	}
}
