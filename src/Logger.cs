/*
 * Wraps log4net behind one lazily created instance that loads the log4net setup from the
 * application config file and then overrides the thresholds of rolling-file and event-log
 * appenders. The constructor takes both level names from Settings when ReadFromRegistry is true
 * and otherwise uses ALL, so the flag must be set before the first GetInstance call. Level names
 * are parsed into LogLevel, mapped onto log4net Level values and applied to appenders of the exact
 * matching type. LogEvent wraps each message, HTML-decodes it and routes it to the named log4net
 * logger at the requested level.
 */
using System;
using Torritix.Services.PHome.Setting;
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using log4net.Core;
using System.Threading;
using System.Net;

namespace Torritix.Services.PHome.Log
{
	public enum LogLevel { OFF, FATAL, ERROR, WARN, INFO, DEBUG, ALL }

	// Singleton
	public class Logger
	{
		private static Logger _instance;

		private Settings _settings;

		private Type _logFileAppenderType;
		private Type _windowsEventLogAppenderType;
	
		private String LogFileLevel;
		private String WindowsEventLogLevel;

        #region static methods and properties
        /// <summary>
        /// Read only once, when the first instance is built; changing it afterwards has no effect.
        /// </summary>
        public static bool ReadFromRegistry = true;

        #endregion

        #region Constructor/s

        // Constructor
        private Logger()
		{
			Initialize();
		}
		public static Logger GetInstance()
		{
			// The lock makes the null check and creation one step, so concurrent first calls still
			// build only one Logger.
			Monitor.Enter(typeof(Logger));
			try
			{
				if (_instance == null)
				{
					_instance = new Logger();
				}
			}
			finally
			{
				Monitor.Exit(typeof(Logger));
			}
			return _instance;
		}
		#endregion

		private void Initialize()
		{
			// These will remain as static values while the application is running.

			_logFileAppenderType = typeof(RollingFileAppender);
			_windowsEventLogAppenderType = typeof(EventLogAppender);

			if (ReadFromRegistry)
			{
				_settings = Settings.GetInstance();

				LogFileLevel = _settings.LogFileLevel;
				WindowsEventLogLevel = _settings.WindowsEventLogLevel;
			}
			else
			{
				LogFileLevel = Convert.ToString(LogLevel.ALL);
				WindowsEventLogLevel = Convert.ToString(LogLevel.ALL);
			}

			// Must run before the appender loop, since the root appenders only exist once the
			// config has been loaded.
			log4net.Config.XmlConfigurator.Configure();

            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();
			foreach (IAppender appender in hierarchy.Root.Appenders)
			{
				if (appender is RollingFileAppender)
				{
					// SetThreshold searches the whole repository by type, so finding one root
					// appender of this kind is enough to update every appender of that type.
					SetThreshold(LogFileAppenderType, LogFileLevel);
				}
				if (appender is EventLogAppender)
				{
					SetThreshold(WindowsEventLogAppenderType, WindowsEventLogLevel);
				}
			}
		}

		public Type WindowsEventLogAppenderType
		{
			get
			{
				return _windowsEventLogAppenderType;
			}
		}

		public Type LogFileAppenderType
		{
			get
			{
				return _logFileAppenderType;
			}
		}

		private Level LogLevelToLevel(LogLevel logLevel)
		{
			Level level = Level.All;

			switch (logLevel)
			{
				case LogLevel.OFF:
					level = Level.Off;
					break;
				case LogLevel.FATAL:
					level = Level.Fatal;
					break;
				case LogLevel.ERROR:
					level = Level.Error;
					break;
				case LogLevel.WARN:
					level = Level.Warn;
					break;
				case LogLevel.INFO:
					level = Level.Info;
					break;
				case LogLevel.DEBUG:
					level = Level.Debug;
					break;
                // LogLevel.ALL lands here and becomes Level.All, letting every event through.
                default:
                    level = Level.All;
                    break;
            }

			return level;
		}

		public void SetThreshold(Type appenderType, String level)
		{
			LogLevel logLevel = LogLevel.DEBUG;

			if (level != null)
			{
				try
				{
					// Trim and ToUpper make the parse tolerant, e.g. " warn " becomes WARN and
					// then Level.Warn.
					logLevel = (LogLevel)Enum.Parse(typeof(LogLevel), level.Trim().ToUpper());
				}
				catch
				{
					// Any unknown name falls back to DEBUG instead of failing, as does a null name
					// below.
					logLevel = LogLevel.DEBUG;
				}
			}
			else
			{
				logLevel = LogLevel.DEBUG;
			}

			this.SetThreshold(appenderType, logLevel);
		}

		// This will set the Threshold on all Appenders of AppenderType
		public void SetThreshold(Type appenderType, LogLevel logLevel)
		{
			Level level = LogLevelToLevel(logLevel);

			foreach (AppenderSkeleton appender in LogManager.GetRepository().GetAppenders())
			{
				// Exact type comparison, so subclasses of the given appender type are left
				// unchanged.
				if (appender.GetType() == appenderType)
				{
					appender.Threshold = level;
					// Applies the changed threshold to the live appender.
					appender.ActivateOptions();
				}
			}
		}

		public void LogEvent(Type type, LogLevel logLevel, String message)
		{
			LogEvent(type.FullName, logLevel, message, null);
        }

		public void LogEvent(Type type, LogLevel logLevel, String message, Exception e)
		{
			LogEvent(type.FullName, logLevel, message, e);
		}

		public void LogEvent(String name, LogLevel logLevel, String message)
		{
			LogEvent(name, logLevel, message, null);
		}

		public void LogEvent(String name, LogLevel logLevel, String message, Exception e)
		{
			string decoded = String.Format("Message=[{0}]", message);
			// Decoding happens after wrapping, so "a &amp; b" is logged as "Message=[a & b]".
			decoded = WebUtility.HtmlDecode(decoded);
			log4net.ILog logger = log4net.LogManager.GetLogger(name);
			switch (logLevel)
			{
				case LogLevel.FATAL:
					// The Is*Enabled check tests the logger's own level; appender thresholds
					// filter again after it.
					if (logger.IsFatalEnabled)
					{
						logger.Fatal(decoded, e);
					}
					break;
				case LogLevel.ERROR:
					if (logger.IsErrorEnabled)
					{
						logger.Error(decoded, e);
					}
					break;
				case LogLevel.WARN:
					if (logger.IsWarnEnabled)
					{
						logger.Warn(decoded, e);
					}
					break;
				case LogLevel.INFO:
					if (logger.IsInfoEnabled)
					{
						logger.Info(decoded, e);
					}
					break;
				case LogLevel.DEBUG:
					if (logger.IsDebugEnabled)
					{
						logger.Debug(decoded, e);
					}
					break;
				// OFF drops the event entirely.
				case LogLevel.OFF:
					break;
				// Reached by ALL, which is logged at debug level.
				default:
					if (logger.IsDebugEnabled)
					{
						logger.Debug(decoded, e);
					}
					break;
			}
		}
	}
}
