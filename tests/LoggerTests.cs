/*
 * Checks with xUnit that the Logger singleton sets the thresholds of the log4net rolling file and
 * event log appenders from registry values, writes decoded messages to each sink by those
 * thresholds, and resolves the log folder when a pattern is formatted. The static constructor runs
 * before any test: it points Mono's registry and event log at a temp folder and seeds the values
 * that Logger.GetInstance reads. The helpers read thresholds from the log4net repository, the log
 * file with shared access, and event log entries as "type message" lines.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using log4net;
using log4net.Appender;
using log4net.Core;
using log4net.Util;
using Microsoft.Win32;
using Torritix.Services.PHome.Log;
using Torritix.Services.PHome.Setting;
using Xunit;

namespace Torritix.Services.PHome.Tests
{
	// Logger is a singleton, so all tests share the instance started here, on the example's
	// App.config, with the registry and the event log in a folder of their own. A test that
	// changes a setting or a threshold puts it back.
	public class LoggerTests
	{
		private const String Key = @"HKEY_LOCAL_MACHINE\SOFTWARE\Torritix\PHome";
		/// <summary>
		/// A fresh GUID per run keeps separate runs from sharing a registry, an event log or a log
		/// file.
		/// </summary>
		private static readonly String Root = Path.Combine(Path.GetTempPath(), "phome-tests-" + Guid.NewGuid().ToString("N"));
		private static readonly String LogDir = Path.Combine(Root, "logs");
		private static readonly Logger Log;

		static LoggerTests()
		{
			// These variables are set before any registry or event log use, so everything below
			// lands under Root.
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
			Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + Path.Combine(Root, "eventlog"));
			Registry.SetValue(Key, "LogDir", LogDir);
			Registry.SetValue(Key, "LogFileLevel", " info ");
			Registry.SetValue(Key, "WindowsEventLogLevel", "3");
			// The Logger is created only after seeding, so it reads these three values.
			Log = Logger.GetInstance();
		}

		private static Level Threshold(Type appenderType)
		{
			// Single throws unless the repository holds exactly one appender of that type.
			return LogManager.GetRepository().GetAppenders().Cast<AppenderSkeleton>().Single(a => a.GetType() == appenderType).Threshold;
		}

		private static String LogFile()
		{
			// FileShare.ReadWrite lets the file be read while the appender still holds it open for
			// writing.
			using (FileStream stream = new FileStream(Path.Combine(LogDir, "PHome.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			using (StreamReader reader = new StreamReader(stream))
			{
				return reader.ReadToEnd();
			}
		}

		private static String EventLogText()
		{
			return String.Join("\n", new EventLog("Application").Entries.Cast<EventLogEntry>().Select(e => e.EntryType + " " + e.Message));
		}

		[Fact]
		public void Start_TakesLevelsFromRegistryOrAll()
		{
			// " info " is trimmed and upper-cased; "3" parses as WARN.
			Assert.Equal(Level.Info, Threshold(typeof(RollingFileAppender)));
			Assert.Equal(Level.Warn, Threshold(typeof(EventLogAppender)));

			// A second instance through the private constructor runs Initialize again.
			Logger.ReadFromRegistry = false;
			try
			{
				// Passing true allows the private constructor; with ReadFromRegistry false, both
				// thresholds are expected to be All.
				Activator.CreateInstance(typeof(Logger), true);
				Assert.Equal(Level.All, Threshold(typeof(RollingFileAppender)));
				Assert.Equal(Level.All, Threshold(typeof(EventLogAppender)));
			}
			finally
			{
				Logger.ReadFromRegistry = true;
				// This builds the instance again with registry reading on, so later tests see INFO
				// and WARN.
				Activator.CreateInstance(typeof(Logger), true);
			}
		}

		[Fact]
		public void LogEvent_WritesDecodedMessagesAtTheirLevels()
		{
			Log.LogEvent(typeof(LoggerTests), LogLevel.INFO, "file &amp; only");
			Log.LogEvent(typeof(LoggerTests), LogLevel.DEBUG, "below both", null);
			Log.LogEvent("PHome.Test", LogLevel.OFF, "never");
			Log.LogEvent("PHome.Test", LogLevel.ERROR, "both", new InvalidOperationException("cause"));

			String file = LogFile();
			Assert.Contains("INFO  Torritix.Services.PHome.Tests.LoggerTests - Message=[file & only]", file);
			// The exception text is expected on the line after the message.
			Assert.Contains("ERROR PHome.Test - Message=[both]" + Environment.NewLine + "System.InvalidOperationException: cause", file);
			Assert.DoesNotContain("below both", file);
			Assert.DoesNotContain("never", file);

			String events = EventLogText();
			Assert.Contains("Error PHome.Test - Message=[both]", events);
			// INFO is below the event log's WARN threshold, so it reaches only the file.
			Assert.DoesNotContain("file & only", events);
		}

		[Fact]
		public void SetThreshold_ChangesOnlyThatAppenderType()
		{
			try
			{
				// A level name that is not recognised is expected to fall back to Debug.
				Log.SetThreshold(Log.LogFileAppenderType, "unknown");
				Assert.Equal(Level.Debug, Threshold(typeof(RollingFileAppender)));
				Assert.Equal(Level.Warn, Threshold(typeof(EventLogAppender)));
				// A message logged at ALL shows up in the file as DEBUG.
				Log.LogEvent(typeof(LoggerTests), LogLevel.ALL, "all as debug");
				Assert.Contains("DEBUG Torritix.Services.PHome.Tests.LoggerTests - Message=[all as debug]", LogFile());

				Log.SetThreshold(Log.LogFileAppenderType, LogLevel.OFF);
				Log.LogEvent("PHome.Test", LogLevel.FATAL, "file is off");
				Assert.DoesNotContain("file is off", LogFile());

				// The cast selects the String overload, and null is expected to give Debug like an
				// empty value.
				Log.SetThreshold(Log.LogFileAppenderType, (String)null);
				Assert.Equal(Level.Debug, Threshold(typeof(RollingFileAppender)));
			}
			finally
			{
				// This puts back INFO, the value seeded in the registry.
				Log.SetThreshold(Log.LogFileAppenderType, LogLevel.INFO);
			}
		}

		[Fact]
		public void SpecialFolderPatternConverter_WritesLogDirAsItIsNow()
		{
			Assert.True(File.Exists(Path.Combine(LogDir, "PHome.log")));

			PatternString pattern = new PatternString();
			pattern.AddConverter("logdir", typeof(SpecialFolderPatternConverter));
			pattern.ConversionPattern = "%logdir/PHome.log";
			pattern.ActivateOptions();
			try
			{
				// Format reads the registry at the moment it is called, so the new folder shows
				// without reconfiguring.
				Registry.SetValue(Key, "LogDir", "/elsewhere");
				Assert.Equal("/elsewhere/PHome.log", pattern.Format());

				// A missing LogDir is null and writes nothing; a missing level is empty.
				using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Torritix\PHome", true))
				{
					key.DeleteValue("LogDir");
					key.DeleteValue("LogFileLevel");
				}
				Assert.Null(Settings.GetInstance().LogDir);
				// With LogDir missing, the converter writes nothing and only "/PHome.log" is left.
				Assert.Equal("/PHome.log", pattern.Format());
				Assert.Equal("", Settings.GetInstance().LogFileLevel);
			}
			finally
			{
				// This puts back the seeded values for the other tests.
				Registry.SetValue(Key, "LogDir", LogDir);
				Registry.SetValue(Key, "LogFileLevel", " info ");
			}
		}
	}
}
