/*
 * Tests the update schedule and how the update check handles failure. Each test sets app settings
 * through TestSupport and then calls RalriDexUpdaterHelper. The last test instead uses reflection
 * to call the form's private DoVersionCheck.
 */
using System;
using System.Reflection;
using System.Runtime.Serialization;
using RalriDex.BusinessLogic;
using Xunit;

namespace RalriDex.Tests
{
    public class UpdaterTests
    {
        /// <summary>
        /// Subtracts the answered milliseconds from the time left until expected, and allows 5
        /// seconds either way, because DateTime.Now moves on between the call and the assertion.
        /// </summary>
        private static void AssertAbout(DateTime expected, int milliseconds) =>
            Assert.InRange((expected - DateTime.Now).TotalMilliseconds - milliseconds, -5000, 5000);

        [Fact]
        public void IntervalModeChecksAtOnceThenEveryInterval()
        {
            TestSupport.SetAppSetting("UseUpdateCheckerTimeInterval", "true");
            TestSupport.SetAppSetting("UpdateCheckerTimeInterval", "15");
            Assert.Equal(0, RalriDexUpdaterHelper.GetCheckerTimeInterval(isInitialTime: true));
            // 15 minutes is 15 × 60 × 1000 = 900000 ms.
            Assert.Equal(15 * 60 * 1000, RalriDexUpdaterHelper.GetCheckerTimeInterval(isInitialTime: false));
        }

        [Fact]
        public void WindowModeChecksInsideTheDailyWindow()
        {
            DateTime today = DateTime.Today;
            int hour = DateTime.Now.Hour;
            // The window starts at the current hour, so now lies inside it for the first pair of
            // assertions.
            TestSupport.SetAppSetting("UseUpdateCheckerTimeInterval", "false");

            // Inside the window: at once, then at the next day's window start.
            TestSupport.SetAppSetting("UpdateCheckerHourStart", hour.ToString());
            TestSupport.SetAppSetting("UpdateCheckerHourEnd", (hour + 1).ToString());
            Assert.Equal(0, RalriDexUpdaterHelper.GetCheckerTimeInterval(isInitialTime: true));
            // A non-initial check always moves the window start to the next day, even when now is
            // inside the window.
            AssertAbout(today.AddHours(hour).AddDays(1), RalriDexUpdaterHelper.GetCheckerTimeInterval(isInitialTime: false));

            // Before the window: at its start today.
            TestSupport.SetAppSetting("UpdateCheckerHourStart", (hour + 1).ToString());
            TestSupport.SetAppSetting("UpdateCheckerHourEnd", (hour + 2).ToString());
            AssertAbout(today.AddHours(hour + 1), RalriDexUpdaterHelper.GetCheckerTimeInterval(isInitialTime: true));

            // After the window: at its start tomorrow.
            TestSupport.SetAppSetting("UpdateCheckerHourStart", "0");
            TestSupport.SetAppSetting("UpdateCheckerHourEnd", "0");
            // With start and end both 0 the window is empty and now is already past its start, so
            // the answer is the time left until tomorrow's midnight.
            AssertAbout(today.AddDays(1), RalriDexUpdaterHelper.GetCheckerTimeInterval(isInitialTime: true));
        }

        [Fact]
        public void CheckThatFailsAnswersNoUpdate()
        {
            // The download fails here, so DoCheck logs the exception and returns a new response
            // with NeedUpdate left at false.
            TestSupport.SetAppSetting("telritraApiUrl", "http://localhost:9/api/mpt/check");
            MPTCheckResponseData responseData = RalriDexUpdaterHelper.DoCheck();
            Assert.NotNull(responseData);
            Assert.False(responseData.NeedUpdate);
        }

        /// <summary>
        /// The timer's check on a form whose menu is gone and whose timer is cleared, as after Close.
        /// Not constructed, so no window is made in the test domain.
        /// </summary>
        [Fact]
        public void CheckOnAClosedFormThrowsNothing()
        {
            object form = FormatterServices.GetUninitializedObject(typeof(TelritraPrintToolForm));
            // Keeps the finalizer from running on an object whose constructor never ran.
            GC.SuppressFinalize(form);
            // The single timer-state argument is null. The test passes as long as Invoke throws
            // nothing.
            typeof(TelritraPrintToolForm).GetMethod("DoVersionCheck", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null });
        }
    }
}
