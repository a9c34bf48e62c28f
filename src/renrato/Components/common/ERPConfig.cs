/*
 * Reads appSettings values by key, giving "" when the key is absent.
 */
using System.Configuration;

namespace renrato.Components.common
{
	public static class ERPConfig
	{
		public static string GetString(string key)
		{
			return ConfigurationManager.AppSettings[key] ?? "";
		}
	}
}
