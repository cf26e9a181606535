using RalriDex.Logging;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Reflection;

namespace RalriDex.BusinessLogic
{
    /// <summary>
    /// Asks the update API whether a newer version is out, and when to ask next.
    /// </summary>
    public static class RalriDexUpdaterHelper
    {
        /// <summary>
        /// The last update message, kept until GetPrintersInformation hands it on.
        /// </summary>
        public static string Message { get; set; } = "";

        public static string MptDownloadUrl => AppSettings.MptDownloadUrl;

        /// <summary>
        /// Milliseconds until the next check: every UpdateCheckerTimeInterval minutes, or else
        /// once a day in the window from UpdateCheckerHourStart to UpdateCheckerHourEnd, local
        /// time. The first check runs at once when it falls in that window.
        /// </summary>
        public static int GetCheckerTimeInterval(bool isInitialTime)
        {
            if (AppSettings.UseUpdateCheckerTimeInterval)
            {
                return isInitialTime ? 0 : (int)TimeSpan.FromMinutes(AppSettings.UpdateCheckerTimeInterval).TotalMilliseconds;
            }
            DateTime now = DateTime.Now;
            DateTime windowStart = now.Date.AddHours(AppSettings.UpdateCheckerHourStart);
            if (isInitialTime && now >= windowStart && now < now.Date.AddHours(AppSettings.UpdateCheckerHourEnd))
            {
                return 0;
            }
            if (!isInitialTime || now >= windowStart)
            {
                windowStart = windowStart.AddDays(1);
            }
            return (int)(windowStart - now).TotalMilliseconds;
        }

        public static MPTCheckResponseData DoCheck()
        {
            try
            {
                using (var client = new WebClient())
                {
                    client.QueryString["version"] = Assembly.GetEntryAssembly().GetName().Version.ToString();
                    var responseData = JsonConvert.DeserializeObject<MPTCheckResponseData>(client.DownloadString(AppSettings.TelritraApiUrl));
                    if (responseData.NeedUpdate)
                    {
                        Message = responseData.Message;
                    }
                    return responseData;
                }
            }
            catch (Exception ex)
            {
                RalriDexLogger.LogException(ex);
                return new MPTCheckResponseData();
            }
        }
    }
}
