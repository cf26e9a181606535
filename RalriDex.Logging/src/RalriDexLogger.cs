/*
 * Sends NLog events through one cached logger named after this class, but only when the
 * EnableLogging app setting is "true" in any letter case. Log hands its own failures to
 * LogException, which silently drops any error it hits.
 */
using System;
using System.Configuration;
using NLog;

namespace RalriDex.Logging
{
	public class RalriDexLogger : Logger
	{
		private static RalriDexLogger _instance;

		/// <summary>
		/// The logger is fetched from NLog on first use, then reused from _instance.
		/// </summary>
		private static RalriDexLogger Instance => _instance ?? (_instance = (RalriDexLogger)LogManager.GetLogger(nameof(RalriDexLogger), typeof(RalriDexLogger)));

		public static void Log(LogLevel logLevel, string message)
		{
			try
			{
				// The setting is upper-cased, so "true" and "TRUE" both match, but "yes" does not.
				if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["EnableLogging"]) && ConfigurationManager.AppSettings["EnableLogging"].ToUpper() == bool.TrueString.ToUpper())
				{
					LogEventInfo logEvent = new LogEventInfo(logLevel, Instance.Name, message);
					Instance.Log(logEvent);
				}
			}
			catch (Exception e)
			{
				LogException(e);
			}
		}

		public static void LogException(Exception exception)
		{
			try
			{
				if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["EnableLogging"]) && ConfigurationManager.AppSettings["EnableLogging"].ToUpper() == bool.TrueString.ToUpper())
				{
					// The exception's message becomes the event text, with the exception itself
					// attached.
					LogEventInfo logEvent = new LogEventInfo(LogLevel.Error, Instance.Name, null, exception.Message, null, exception);
					Instance.Log(logEvent);
				}
			}
			catch (Exception)
			{
			}
		}
	}
}
