using System;
using Torritix.Services.PHome.Log;

namespace Torritix.Services.PHome.Example
{
	// The calling program: its App.config holds the log4net section, and the levels and the
	// log folder come from the registry.
	class Program
	{
		static void Main()
		{
			Logger logger = Logger.GetInstance();

			logger.LogEvent(typeof(Program), LogLevel.INFO, "Service started");
			logger.LogEvent(typeof(Program), LogLevel.DEBUG, "Settings read");
			logger.LogEvent("PHome.Worker", LogLevel.WARN, "Queue &amp; disk nearly full");
			logger.LogEvent("PHome.Worker", LogLevel.ERROR, "Job failed", new InvalidOperationException("no data"));

			logger.SetThreshold(logger.LogFileAppenderType, "debug");
			logger.LogEvent(typeof(Program), LogLevel.DEBUG, "Log file threshold is now DEBUG");
			logger.LogEvent(typeof(Program), LogLevel.FATAL, "Service stopping");
		}
	}
}
