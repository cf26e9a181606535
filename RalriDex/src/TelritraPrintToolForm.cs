/*
 * Runs a hidden tray form that starts a local hub and a relay client, listens on a named pipe, and
 * periodically checks for a newer version. Load fills the menu, then starts StartServer and
 * StartVersionChecker on pool tasks so the UI thread is not held up. Once startup succeeds,
 * StartServer starts the pipe listener, whose messages from later launches go to JoinGroup;
 * JoinGroup saves the browser ID to settings and asks the relay client to join that group. The
 * version check runs on a one-shot timer that re-arms itself and uses Invoke to change the menu on
 * the UI thread.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using RalriDex.BuisnessLogic;
using RalriDex.BusinessLogic;
using RalriDex.Logging;
using NLog;

namespace RalriDex
{
    public partial class TelritraPrintToolForm : Form
    {
        /// <summary>
        /// One-shot timer for the version check; it is created on a pool task and read again in
        /// each callback.
        /// </summary>
        private System.Threading.Timer checkerTimer;

        public TelritraPrintToolForm()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// Strips the protocol from the passed ID before the designer code runs.
        /// </summary>
        public TelritraPrintToolForm(string browserID)
        {
            this.BrowserID = IPCPipe.RemoveProtocol(browserID);
            this.InitializeComponent();
        }
        /// <summary>
        /// Object returned by the local hub start; it stays null when that start throws.
        /// </summary>
        IDisposable SignalR { get; set; }
        /// <summary>
        /// Relay client used by JoinGroup; it stays null when the relay connection fails.
        /// </summary>
        RalriDexClient SignalRClient { get; set; }
        private string BrowserID { get; set; }

        private void CloseMenuItem_Click(object sender, EventArgs e)
        {
            // Disposing and clearing the timer makes the pending check's null-conditional Change
            // do nothing.
            if (checkerTimer != null)
            {
                checkerTimer.Dispose();
                checkerTimer = null;
            }
            this.Close();
        }

        private void TelritraPrintToolForm_Load(object sender, EventArgs e)
        {
            try
            {
                // The form is created Minimized with no control box; hiding it leaves only the
                // tray icon.
                this.Hide();
                RalriDexLogger.Log(LogLevel.Debug, "Starting server...");

                this.VersionMenuItem.Text = string.Format("Version {0}", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                this.URLMenuItem.Text = string.Format("Host Url: {0}", RalriDexHub.GetServerURI());

                this.LoadPrintTestPageItems();

                // Server startup and the version checker run on separate pool tasks, so neither
                // waits for the other or for Load.
                Task.Run(() =>
                {
                    this.StartServer();
                });

                Task.Run(() =>
                {
                    this.StartVersionChecker();
                });
            }
            catch (Exception ex)
            {
                RalriDexLogger.LogException(ex);
            }
        }
        /// <summary>
        /// Runs on a pool thread. Startup counts as successful if either the local hub or the relay
        /// client starts; only when both fail does it show an error and close the app.
        /// </summary>
        private void StartServer()
        {
            string serverURI = string.Empty;
            bool isLocalServerStarted = false;
            bool isPublicServerStarted = false;
            string publicEndPoint = string.Empty;
            try
            {
                serverURI = RalriDexHub.GetServerURI();
                // An empty URI only shows the error balloon; the start attempts below still run.
                if (string.IsNullOrEmpty(serverURI))
                {
                    this.DisplayError(string.Format("RalriDex is not able to start on {0}", serverURI));
                }
                RalriDexLogger.Log(LogLevel.Info, "TelritraPrintToolForm_Load: Attempting to start MPT on " + serverURI);
                try
                {
                    this.SignalR = RalriDexHub.Start(serverURI);
                    isLocalServerStarted = true;

                }
                catch (Exception ex)
                {
                    RalriDexLogger.Log(LogLevel.Error, "TelritraPrintToolForm_Load: Server failed to start. A server is already running on " + serverURI + " or insufficient permissions \n Exception : " + ex.Message + " , " + ex.StackTrace);
                }
                try
                {
                    // The info balloon appears only when the local hub failed, so the relay is the
                    // only remaining path.
                    if (!isLocalServerStarted)
                    {
                        DisplayTootip("Info", "Connecting to Telritra Relay Service");
                    }
                    publicEndPoint = RalriDexHub.GetRelayServerURI();
                    this.SignalRClient = new RalriDexClient(publicEndPoint, this.BrowserID);
                    isPublicServerStarted = true;
                }
                catch (Exception ex)
                {
                    RalriDexLogger.Log(LogLevel.Error, "TelritraPrintToolForm_Load: Relay client failed to start.\n Exception : " + ex.Message + " , " + ex.StackTrace);
                }
                // Reached with both flags false only when both attempts threw; the outer catch
                // then reports the error and closes the form.
                if (!isLocalServerStarted && !isPublicServerStarted)
                    throw new Exception("RalriDex failed to start");

                // Listening runs on its own pool task, so the registry update and balloon below
                // are not held up by Listen.
                Task.Run(() =>
                {
                    this.StartIPC();
                });

                this.UpdateRegistry();
                // Calls the handler directly; the form starts Minimized, so it shows the balloon
                // with the text set most recently, for example the designer's ready message.
                this.TelritraPrintToolForm_Resize(this, null);
            }
            catch (Exception ex)
            {
                this.DisplayError(string.Format("RalriDex is not able to start on {0}", serverURI));
                RalriDexLogger.Log(LogLevel.Error, "TelritraPrintToolForm_Load: Server failed to start. A server is already running on " + serverURI);
                RalriDexLogger.LogException(ex);
                // Close must run on the UI thread because this method runs on a pool task; going
                // through the Close handler also disposes the checker timer.
                this.Invoke((MethodInvoker)(() =>
                {
                    this.CloseMenuItem_Click(this, null);
                }));
                return;
            }
            RalriDexLogger.Log(LogLevel.Debug, "TelritraPrintToolForm_Load: Server started at " + serverURI);
        }

        public void StartIPC()
        {
            try
            {
                IPCPipe pipe = new IPCPipe();
                // JoinGroup is the callback that receives each message from the pipe.
                pipe.Listen(Program.PIPE_NAME, this.JoinGroup, IPCPipe.Mode.MultiUser);
            }
            catch (Exception ex)
            {
                RalriDexLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Saves the stripped ID to user settings, so the next first-instance launch reads it
        /// through GetBrowserID.
        /// </summary>
        private void SetBrowserID(string browserID)
        {
            string strippedBrowserID = IPCPipe.RemoveProtocol(browserID);
            RalriDexLogger.Log(LogLevel.Trace, $"SetBrowserID d: {browserID} and {strippedBrowserID}");
            Properties.Settings.Default["BrowserID"] = strippedBrowserID;
            Properties.Settings.Default.Save();
            RalriDexLogger.Log(LogLevel.Trace, $" after save {Properties.Settings.Default["BrowserID"]}");
        }

        /// <summary>
        /// Returns an empty string when reading the setting throws.
        /// </summary>
        public static string GetBrowserID()
        {
            string browserId = string.Empty;
            try
            {
                browserId = Properties.Settings.Default.BrowserID;
            }
            catch (Exception ex)
            {
                RalriDexLogger.LogException(ex);
            }
            return browserId;
        }

        /// <summary>
        /// The ID is saved first and then read back, so the group joined is the persisted value. If
        /// the relay client was not created, the exception from the join is caught and logged.
        /// </summary>
        private void JoinGroup(string browserID)
        {
            try
            {
                RalriDexLogger.Log(LogLevel.Trace, "join group browser id: " + browserID);
                this.SetBrowserID(browserID);
                RalriDexLogger.Log(LogLevel.Error, $" after set browserid {GetBrowserID()}");
                SignalRClient.InitiateOrJoinGroup(GetBrowserID());
                }
            catch (Exception ex)
            {
                RalriDexLogger.LogException(ex);
            }
        }

        public void UpdateRegistry()
        {
            try
            {
                // Registers the MPT scheme with the entry assembly's path; any failure is only
                // logged.
                RegistryHelper.RegisterURI("MPT", "Telritra Print tool", Assembly.GetEntryAssembly().Location, RegistryHelper.Type.ONE_TYPE);
                RalriDexLogger.Log(LogLevel.Error, "RegUpdated");
            }
            catch (Exception ex)
            {
                RalriDexLogger.LogException(ex);
            }
        }

        /// <summary>
        /// The balloon timeout argument is in milliseconds, the same as in DisplayTootip.
        /// </summary>
        private void DisplayError(string error)
        {
            this.MPTTrayIcon.BalloonTipIcon = ToolTipIcon.Error;
            this.MPTTrayIcon.BalloonTipText = error;
            this.MPTTrayIcon.BalloonTipTitle = "Starting Error";
            this.MPTTrayIcon.Text = "RalriDex";
            this.MPTTrayIcon.ShowBalloonTip(500);
        }

        private void DisplayTootip(string title, string message)
        {
            this.MPTTrayIcon.BalloonTipIcon = ToolTipIcon.Info;
            this.MPTTrayIcon.BalloonTipText = message;
            this.MPTTrayIcon.BalloonTipTitle = title;
            this.MPTTrayIcon.Text = "RalriDex";
            this.MPTTrayIcon.ShowBalloonTip(1000);
        }

        /// <summary>
        /// Called from StartServer; it shows a balloon only while the form is minimized.
        /// </summary>
        private void TelritraPrintToolForm_Resize(object sender, EventArgs e)
        {
            if (FormWindowState.Minimized == this.WindowState)
            {
                MPTTrayIcon.ShowBalloonTip(500);
            }
        }
        /// <summary>
        /// Clears the submenu before refilling it, so repeated calls do not add duplicate printers.
        /// </summary>
        private void LoadPrintTestPageItems()
        {
            if (this.PrintTestPageMenuItem == null) return;
            this.RemoveLinks(this.PrintTestPageMenuItem.DropDownItems);

            var printerNames = PrinterHelper.GetLocalPrinterList();
            foreach (var printerName in printerNames)
            {
                this.PrintTestPageMenuItem.DropDownItems.Add(this.CreateTestPrinterItem(printerName));
            }
        }

        private void RemoveLinks(ToolStripItemCollection toolStripItemCollection)
        {
            if (toolStripItemCollection == null) return;
            toolStripItemCollection.Clear();
        }

        private ToolStripItem CreateTestPrinterItem(string printerName)
        {
            // Each button's handler captures its own printer name, and each click creates a new
            // PrinterTester.
            var menuItem = new ToolStripButton(printerName);
            menuItem.Click += (object sender, EventArgs e) =>
            {
                PrinterTester pt = new PrinterTester(printerName);
                pt.PrintTestPage();
            };
            return menuItem;
        }

        /// <summary>
        /// A period of Infinite makes the timer fire once; DoVersionCheck sets the next due time
        /// after each check.
        /// </summary>
        private void StartVersionChecker()
        {
            int initialInterval = RalriDexUpdaterHelper.GetCheckerTimeInterval(isInitialTime: true);
            this.checkerTimer = new System.Threading.Timer(this.DoVersionCheck, null, initialInterval, System.Threading.Timeout.Infinite);
        }
        private delegate void UpdateMenuDelegate(bool needUpdate);
        /// <summary>
        /// Runs on a thread-pool timer thread. Invoke waits until the menu update has run on the UI
        /// thread, and a failed check is logged without stopping the re-arm.
        /// </summary>
        private void DoVersionCheck(object state)
        {
            try
            {
                MPTCheckResponseData responseData = RalriDexUpdaterHelper.DoCheck();

                this.Invoke(new UpdateMenuDelegate(this.UpdateMenu), new object[] { responseData.NeedUpdate });
            }
            catch (Exception ex)
            {
                RalriDexLogger.LogException(ex);
            }

            int interval = RalriDexUpdaterHelper.GetCheckerTimeInterval(isInitialTime: false);
            // Re-armed only after the check and the menu update have completed, so the next
            // interval is measured from the end of this check. Close disposes and clears the timer.
            checkerTimer?.Change(interval, System.Threading.Timeout.Infinite);
        }
        private void UpdateMenu(bool needUpdate)
        {
            // The item is found by its Name, so at most one Update item is ever inserted.
            ToolStripMenuItem updateMenuItem = this.MPTContextMenuStrip.Items["UpdateMenuItem"] as ToolStripMenuItem;
            if (needUpdate)
            {
                if (updateMenuItem == null)
                {
                    updateMenuItem = new ToolStripMenuItem();
                    updateMenuItem.Text = "Update";
                    updateMenuItem.Name = "UpdateMenuItem";
                    updateMenuItem.Click += this.UpdateMenuItem_Click;

                    // Without a Version item the index is Count-1, so the item goes at Count, the
                    // end. With the designer's six items, Version is at 3 and Update is inserted
                    // at 4, before the second separator.
                    int index = MPTContextMenuStrip.Items.Count - 1;
                    ToolStripMenuItem versionMenuItem = this.MPTContextMenuStrip.Items["VersionMenuItem"] as ToolStripMenuItem;
                    if (versionMenuItem != null)
                    {
                        index = MPTContextMenuStrip.Items.IndexOf(versionMenuItem);
                    }
                    this.MPTContextMenuStrip.Items.Insert(index + 1, updateMenuItem);
                }
                // The balloon appears after every check that reports an update, even if the item
                // already exists.
                DisplayUpdateNotification();
            }
            else
            {
                if (updateMenuItem != null)
                {
                    this.MPTContextMenuStrip.Items.Remove(updateMenuItem);
                }
            }
        }
        /// <summary>
        /// Does nothing when the download URL is null or empty; otherwise it hands the URL to
        /// Process.Start.
        /// </summary>
        private void UpdateMenuItem_Click(object sender, EventArgs e)
        {
            string mptDownloadUrl = RalriDexUpdaterHelper.MptDownloadUrl;            
            if (!string.IsNullOrEmpty(mptDownloadUrl))
            {
                Process.Start(mptDownloadUrl);
            }
        }
        private void DisplayUpdateNotification()
        {
            RalriDexLogger.Log(LogLevel.Trace, "DisplayUpdateNotification: before popup open");
            this.MPTTrayIcon.Visible = true;
            this.MPTTrayIcon.BalloonTipIcon = ToolTipIcon.Info;
            this.MPTTrayIcon.BalloonTipText = "• A new version is available.\n• Please right-click the MPT icon and \n  select \"Update\".";
            this.MPTTrayIcon.BalloonTipTitle = "RalriDex Update";
            this.MPTTrayIcon.Text = "RalriDex";
            // The balloon requests a timeout of 60000 ms, one minute.
            this.MPTTrayIcon.ShowBalloonTip(60000);
        RalriDexLogger.Log(LogLevel.Trace, "DisplayUpdateNotification: after popup open");

        }

        /// <summary>
        /// Hides the tray icon as the form closes; any exception from this is ignored.
        /// </summary>
        private void TelritraPrintToolForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                this.MPTTrayIcon.Visible = false;
            }
            catch
            { }
        }
    }
}
