using System;
using System.Threading;
using Microsoft.Win32;

namespace Torritix.Services.PHome.Setting
{
	// Singleton over the service's registry settings
	public class Settings
	{
		private const String RegistryKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Torritix\PHome";

		private static Settings _settings;

		private Settings()
		{
		}

		public static Settings GetInstance()
		{
			Monitor.Enter(typeof(Settings));
			try
			{
				if (_settings == null)
				{
					_settings = new Settings();
				}
			}
			finally
			{
				Monitor.Exit(typeof(Settings));
			}
			return _settings;
		}

		// Each property reads the registry at every get, so a changed value shows at once.

		// A missing LogDir is null.
		public String LogDir
		{
			get
			{
				return (String)Registry.GetValue(RegistryKey, "LogDir", null);
			}
		}

		// A missing level is an empty string, which Logger.SetThreshold turns into DEBUG.
		public String LogFileLevel
		{
			get
			{
				return Convert.ToString(Registry.GetValue(RegistryKey, "LogFileLevel", null));
			}
		}

		public String WindowsEventLogLevel
		{
			get
			{
				return Convert.ToString(Registry.GetValue(RegistryKey, "WindowsEventLogLevel", null));
			}
		}
	}
}
