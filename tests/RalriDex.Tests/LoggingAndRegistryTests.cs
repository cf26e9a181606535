/*
 * Checks that RalriDexLogger honours the EnableLogging setting, that EldaLorLogger writes its
 * level, name and message, and that RegistryHelper.RegisterURI creates a URL protocol key under
 * the current user. Each check reads the result back from the log file or the registry.
 */
using System;
using EldaLor.Log;
using Microsoft.Win32;
using NLog;
using RalriDex.BusinessLogic;
using RalriDex.Logging;
using Xunit;

namespace RalriDex.Tests
{
    public class LoggingAndRegistryTests
    {
        /// <summary>
        /// Reads the log written beside the test assembly.
        /// </summary>
        private static string LogText() => TestSupport.LogText(AppDomain.CurrentDomain.BaseDirectory);

        [Fact]
        public void RalriDexLoggerWritesOnlyWhenEnableLoggingIsTrue()
        {
            // Fresh GUIDs make each message unique, so text left from earlier runs cannot satisfy
            // the asserts.
            string off = Guid.NewGuid().ToString(), on = Guid.NewGuid().ToString();
            // The setting changes at run time within one process, so the logger has to read it on
            // each call for this test to pass.
            TestSupport.SetAppSetting("EnableLogging", "False");
            RalriDexLogger.Log(LogLevel.Info, off);
            TestSupport.SetAppSetting("EnableLogging", "true");
            RalriDexLogger.Log(LogLevel.Info, on);
            Assert.Contains("RalriDexLogger " + on, LogText());
            Assert.DoesNotContain(off, LogText());
        }

        [Fact]
        public void EldaLorLoggerWritesItsEntry()
        {
            string message = Guid.NewGuid().ToString();
            EldaLorLogger.LogInstance(LogLevel.Warn, message);
            Assert.Contains("WARN EldaLorLogger " + message, LogText());
        }

        [Fact]
        public void RegisterURIRegistersTheLinkForTheCurrentUser()
        {
            RegistryHelper.RegisterURI("RalriDexTest", "Test tool", "/opt/tool.exe", RegistryHelper.Type.ONE_TYPE);
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Classes\RalriDexTest"))
            {
                // The default value is URL: followed by the description, and URL Protocol is
                // empty. The open command quotes both the exe path and %1, the placeholder for the
                // link.
                Assert.Equal("URL:Test tool", key.GetValue(""));
                Assert.Equal("", key.GetValue("URL Protocol"));
                Assert.Equal("\"/opt/tool.exe\" \"%1\"", key.OpenSubKey(@"shell\open\command").GetValue(""));
            }
            // The key is removed afterwards so that later runs start without it.
            Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\RalriDexTest");
        }
    }
}
