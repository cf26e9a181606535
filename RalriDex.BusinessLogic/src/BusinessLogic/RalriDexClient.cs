/*
 * Connects to a SignalR relay hub and acts on its messages. A Send message carrying a JSON object
 * queues a print job on PrintHelper's queue, and a GetPrintersInformation request answers the
 * asking browser with this machine's printer list. Each constructor registers the hub handlers
 * first and then starts connecting on a background task. That task retries after each failure and,
 * once connected, joins either one group or each group in a list.
 */
using RalriDex.BuisnessLogic;
using RalriDex.Core.Models;
using RalriDex.Logging;
using System;
using System.Collections.Specialized;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System.Drawing.Printing;

namespace RalriDex.BusinessLogic
{
    public class RalriDexClient
    {
        /// <summary>
        /// Delay between failed connection attempts, in milliseconds.
        /// </summary>
        private const int TIME_DELAY = 120000;

        private HubConnection _connection { get; set; }

        public IHubProxy _hubProxy { get; set; }

        public string _groupID { get; set; }

        public StringCollection GroupIDList { get; set; }

        #region Constructor

        /// <summary>
        /// InitClients registers the handlers before connecting, so they are in place when the
        /// connection starts; the connect loop runs on the thread pool, so the constructor returns
        /// at once.
        /// </summary>
        public RalriDexClient(string relayHubUrl, string groupID)
        {
            _groupID = groupID;

            InitClients(relayHubUrl);

            Task.Run(() =>
            {
                startSingleConnectionWithRetry();
            });
        }

        public RalriDexClient(string relayHubUrl, StringCollection groupIDList)
        {
            GroupIDList = groupIDList;

            InitClients(relayHubUrl);

            Task.Run(() =>
            {
                startMultipleConnectionWithRetry();
            });
        }

        #endregion

        /// <summary>
        /// Acts only when the connection is new or disconnected; once started, it joins _groupID if
        /// that is not blank.
        /// </summary>
        private void startSingleConnectionWithRetry()
        {
            if (_connection == null || _connection.State == ConnectionState.Disconnected)
            {
                // Retries without limit, two minutes apart. Each attempt blocks in Wait until its
                // continuation finishes; a retry runs later on its own thread.
                _connection.Start().ContinueWith(task =>
                     {
                         if (task.IsFaulted)
                         {
                             Task.Delay(TIME_DELAY).ContinueWith(delay => startSingleConnectionWithRetry());
                         }
                         else
                         {
                             if (!string.IsNullOrWhiteSpace(_groupID))
                                 InitiateOrJoinGroup(_groupID);
                         }
                     }).Wait();
            }
        }

        /// <summary>
        /// Same retry pattern as the single-group version, but on success it joins each non-blank
        /// id in GroupIDList.
        /// </summary>
        private void startMultipleConnectionWithRetry()
        {
            if (_connection == null || _connection.State == ConnectionState.Disconnected)
            {
                _connection.Start().ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {
                        Task.Delay(TIME_DELAY).ContinueWith(delay => startMultipleConnectionWithRetry());
                    }
                    else
                    {
                        InitiateOrJoinGroup(GroupIDList);
                    }
                }).Wait();
            }
        }

        private void InitClients(string relayHubUrl)
        {
            _connection = new HubConnection(relayHubUrl);
            // The hub name "RelayHub" and the method names "Send", "GetPrintersInformation",
            // "SendPrinterList" and "JoinGroup" must match the server hub's.
            _hubProxy = _connection.CreateHubProxy("RelayHub");

            _hubProxy.On<string, object>("Send", (name, message) =>
            {
                Send(name, message);
            });

            _hubProxy.On<string>("GetPrintersInformation", (browserId) =>
            {
                GetPrintersInformation(browserId);
            });

        }

        public void Send(string name, object message)
        {
            try
            {
                // Only a JObject payload is handled, and other messages are ignored. The name
                // comes from fileName, or else from documentName, matched case-insensitively, and
                // is empty when neither is present.
                if (message is JObject fileToPrint)
                {
                    var fileName = string.Empty;
                    if (fileToPrint.TryGetValue("fileName", StringComparison.InvariantCultureIgnoreCase, out JToken fileNameToken) ||
                        fileToPrint.TryGetValue("documentName", StringComparison.InvariantCultureIgnoreCase, out fileNameToken))
                    {
                        fileName = fileNameToken.ToString();
                    }
                    RalriDexLogger.Log(LogLevel.Info, "Received Document: " + fileName);
                    // Printing is deferred to PrintHelper's queue so the hub handler returns
                    // quickly; the queued lambda captures fileToPrint and fileName.
                    PrintHelper.queue.actionsToProcess.Enqueue(() => { PrintHelper.Print(fileToPrint, fileName); });
                }
            }
            catch (Exception ex)
            {
                RalriDexLogger.Log(LogLevel.Error, ex.ToString());
            }
        }

        /// <summary>
        /// The printer list is serialized to JSON and then placed as a string inside a second JSON
        /// object, so the receiver must parse Printers a second time; the Invoke call is not
        /// awaited.
        /// </summary>
        public void GetPrintersInformation(string browserID)
        {
            var data = JsonConvert.SerializeObject(PrinterHelper.GetLocalPrinterList());
            PrintersInformation printersInfo = new PrintersInformation()
            {
                ClientId = RalriDexIdentity.Instance.Id.ToString(),
                Printers = data
            };
            string printerData = JsonConvert.SerializeObject(printersInfo);
            _hubProxy.Invoke<string>("SendPrinterList", browserID, printerData);
        }

        /// <summary>
        /// Blank ids are ignored; otherwise _groupID is updated and JoinGroup is sent without
        /// waiting, with faults only logged.
        /// </summary>
        public void InitiateOrJoinGroup(string groupID)
        {
            if (!string.IsNullOrWhiteSpace(groupID))
            {
                _groupID = groupID;
                _hubProxy.Invoke<string>("JoinGroup", groupID).ContinueWith(task => RalriDexLogger.LogException(task.Exception), TaskContinuationOptions.OnlyOnFaulted);
            }
        }

        /// <summary>
        /// Non-blank ids are joined in order, and _groupID ends up holding the last one joined.
        /// </summary>
        public void InitiateOrJoinGroup(StringCollection groupIDList)
        {
            foreach (var groupId in groupIDList)
            {
                if (!string.IsNullOrWhiteSpace(groupId))
                {
                    _groupID = groupId;
                    _hubProxy.Invoke<string>("JoinGroup", groupId).ContinueWith(task => RalriDexLogger.LogException(task.Exception), TaskContinuationOptions.OnlyOnFaulted);
                }
            }

        }
    }
}
