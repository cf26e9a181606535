/*
 * Startup and configuration helpers. AppInstance detects another running copy of the entry
 * executable, forwards a command-line parameter to it over a named pipe, and decodes the first
 * argument. AppSettings reads the appSettings section and applies typed defaults.
 */
using RalriDex.Core.Models;
using RalriDex.Logging;
using NLog;
using System.Configuration;
using System.ComponentModel;
using System.Drawing.Printing;
using System.IO;
using System.IO.Pipes;
using System;

namespace RalriDex.BusinessLogic
{
	public static class AppInstance
	{
		public static bool IsAppRunning(out int processID)
		{
			// Processes are matched by the entry assembly's file name without its extension, so
			// only processes with that same process name count.
			System.Diagnostics.Process [] myProcesses = 
				System.Diagnostics.Process.GetProcessesByName(
				System.IO.Path.GetFileNameWithoutExtension(System.Reflection.Assembly.GetEntryAssembly().Location));
            // One match is just the current process, so an earlier copy is reported only when
            // there are at least two; the first match with a different Id is returned.
            if (myProcesses != null && myProcesses.Length > 1) 
			{
				int currentProcessID = System.Diagnostics.Process.GetCurrentProcess().Id;
				for (int i = 0; i < myProcesses.Length; ++i)
				{
					if (myProcesses[i].Id != currentProcessID)
					{
						processID = myProcesses[i].Id;
						return true;
					}
				}
			}
			// processID is 0 whenever no other copy is found.
			processID = 0;
			return false;
		}

		public static void SendDataToRunningApp(string pipeName, string parameter, int processID)
		{
			using (NamedPipeClientStream ipcpipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut))
			{
				try
				{
					// Waits up to 10 seconds for the server end; on a timeout or any other error,
					// the exception is logged and the parameter is dropped.
					ipcpipe.Connect(10000);
				}
				catch(Exception ex)
				{
					RalriDexLogger.LogException(ex);
					return;
				}

				using (var ipcStreamWriter = new StreamWriter(ipcpipe))
				{
					// Sends the parameter as a single line, which IPCPipe reads with ReadLine;
					// disposing the writer also closes the pipe.
					ipcStreamWriter.AutoFlush = true;
					ipcStreamWriter.WriteLine(parameter);
				}
			}
		}

		/// <summary>
		/// Extension on the argument array: only args[0] is used, percent-decoded so that "a%20b"
		/// becomes "a b", while null or empty args give an empty string.
		/// </summary>
		public static string ParseParameter(this string [] args)
		{
			var parsed = string.Empty;

			if (args != null && args.Length > 0)
			{
                parsed = Uri.UnescapeDataString(args[0]);
			}

			return parsed;
		}
	}

	public class AppSettings
	{

        /// <summary>
        /// Returns the raw text, or defaultValue only when the key is absent; an empty value is
        /// returned as it is.
        /// </summary>
        private static string GetConfigValue(string name, string defaultValue = "")
        {
            string value = ConfigurationManager.AppSettings[name];
            if (value == null)
                value = defaultValue;

            return value;
        }

        /// <summary>
        /// An absent, empty or whitespace value gives defaultValue, but a value other than true or
        /// false makes TryParse set value to false rather than the default.
        /// </summary>
        private static bool GetConfigBool(string name, bool defaultValue)
        {
            bool value = defaultValue;

            if (ConfigurationManager.AppSettings[name] == null)
                return value;

            if (string.IsNullOrWhiteSpace(ConfigurationManager.AppSettings[name]))
                return value;

            bool.TryParse(ConfigurationManager.AppSettings[name], out value);


            return value;
        }

        /// <summary>
        /// Converts the text with the TypeDescriptor converter for T, so "15" gives 15 for int. A
        /// missing key is checked as an empty string, and any value the converter rejects or fails
        /// on yields defaultValue.
        /// </summary>
        private static T GetConfigValue<T>(string name, T defaultValue)
        {

            var converter = TypeDescriptor.GetConverter(typeof(T));
            if (converter != null)
            {
                try
                {
                    var value = GetConfigValue(name);
                    if (converter.IsValid(value))
                        return (T)converter.ConvertFromString(value);
                    else
                        return defaultValue;
                }
                catch { }
            }
            return defaultValue;
        }

        public static string TelritraApiUrl => GetConfigValue("telritraApiUrl");
        public static string MptDownloadUrl => GetConfigValue("MptDownloadUrl");
        public static bool UseUpdateCheckerTimeInterval => GetConfigBool("UseUpdateCheckerTimeInterval", true);
        /// <summary>
        /// Each of these three int settings falls back to its default (10, 9 and 10) when missing
        /// or not a valid int.
        /// </summary>
        public static int UpdateCheckerTimeInterval => GetConfigValue("UpdateCheckerTimeInterval", 10);
        public static int UpdateCheckerHourStart => GetConfigValue("UpdateCheckerHourStart", 9);
        public static int UpdateCheckerHourEnd => GetConfigValue("UpdateCheckerHourEnd", 10);
    }
}
