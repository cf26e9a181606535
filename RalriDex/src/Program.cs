/*
 * Runs the tray tool as a single instance; a second launch hands its parsed argument to the
 * running instance over the named pipe and exits.
 */
using System;
using System.Windows.Forms;
using RalriDex.BusinessLogic;
using RalriDex.Logging;
using NLog;

namespace RalriDex
{
    static class Program
    {
        static TelritraPrintToolForm mainForm;
        internal static TelritraPrintToolForm MainForm { get => mainForm; set => mainForm = value; }

        /// <summary>
        /// Pipe name shared by the sender in Main and the listener started in StartIPC; both sides
        /// must use the same value.
        /// </summary>
        public const string PIPE_NAME = "MPTPipe";


        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            string browserId = AppInstance.ParseParameter(args);

            if (AppInstance.IsAppRunning(out int currentID))
            {
                AppInstance.SendDataToRunningApp(PIPE_NAME, browserId, currentID);
                return;
            }

            // The first instance takes its browser ID from saved user settings.
            MainForm = new TelritraPrintToolForm(TelritraPrintToolForm.GetBrowserID());
            Application.Run(MainForm);
        }
    }
}
