/*
 * SignalR hub for the print tool. Send accepts a JSON print job and queues it on the shared
 * MessageQueue, so printing runs later on that queue's thread rather than inside the hub call. The
 * query methods answer by broadcasting a JSON string through addMessage to every connected client.
 * Static helpers choose the server address from configuration and start the OWIN host. The field
 * initialisers read DocumentStore.Instance and MessageQueue.Instance, so the first hub instance
 * created also starts both background loops.
 */
using RalriDex.BusinessLogic;
using RalriDex.Core.Models;
using RalriDex.Logging;
using Microsoft.AspNet.SignalR;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.Configuration;
using System.Reflection;
using System.Threading.Tasks;

namespace RalriDex.BuisnessLogic
{
    public class RalriDexHub : Hub
    {
        public static readonly object padlock = new object();

        public static string GetServerURI()
        {
            var serverURI = string.Empty;
            // The production key wins. The test key is used only when the first is empty, and an
            // empty string results when both are.
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["RalriDexURL"]))
            {
                serverURI = ConfigurationManager.AppSettings["RalriDexURL"];
            }
            else if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["RalriDexURLTest"]))
            {
                serverURI = ConfigurationManager.AppSettings["RalriDexURLTest"];
            }
            return serverURI;
        }

        public static string GetRelayServerURI()
        {
            var serverURI = string.Empty;
            if (!string.IsNullOrEmpty(ConfigurationManager.AppSettings["RelayServiceURL"]))
            {
                serverURI = ConfigurationManager.AppSettings["RelayServiceURL"];
            }
            return serverURI;
        }

        public static IDisposable Start(string serverURI)
        {
            // Disposing the returned object stops the host.
            return WebApp.Start(serverURI);
        }

        public void Send(string name, object message)
        {
            try
            {
                // Messages that are not JSON objects are ignored without any reply.
                if (message is JObject fileToPrint)
                {
                    var fileName = string.Empty;
                    // "fileName" is preferred over "documentName", and both are matched
                    // case-insensitively. For example, {"DocumentName":"a.pdf"} yields "a.pdf",
                    // and neither key leaves an empty name.
                    if (fileToPrint.TryGetValue("fileName", StringComparison.InvariantCultureIgnoreCase, out JToken tokenFileName) || fileToPrint.TryGetValue("documentName", StringComparison.InvariantCultureIgnoreCase, out tokenFileName))
                    {
                        fileName = tokenFileName.ToString();
                    }
                    RalriDexLogger.Log(LogLevel.Info, $"Received Document: {fileName}");
                    // Returns to the client at once. The closure captures the job object and its
                    // name for the queue thread.
                    queue.actionsToProcess.Enqueue(() =>
                    {
                        PrintHelper.Print(fileToPrint, fileName);
                    });
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged, and the caller receives no error.
                RalriDexLogger.Log(LogLevel.Error, ex.ToString());
            }
        }

        /// <summary>
        /// Set on every hub instance, but Instance always hands back the same shared objects.
        /// </summary>
        private DocumentStore documentStore = DocumentStore.Instance;
        private MessageQueue queue = MessageQueue.Instance;

        public void GetLocalPrinterList()
        {
            var printers = PrinterHelper.GetLocalPrinterList();
            // Broadcasts to all clients, not only the caller.
            this.Clients.All.addMessage(JsonConvert.SerializeObject(printers));
        }

        public void GetPrintersInformation()
        {
            string printers = JsonConvert.SerializeObject(PrinterHelper.GetLocalPrinterList());
            // The updater message is sent once and cleared just after. A second call sends an
            // empty Message.
            var printersObject = new PrintersInformation { ClientId = RalriDexIdentity.Instance.Id.ToString(), Printers = printers, Message = RalriDexUpdaterHelper.Message };
            this.Clients.All.addMessage(JsonConvert.SerializeObject(printersObject));
            RalriDexUpdaterHelper.Message = "";
        }

        public void GetClientId()
        {
            this.Clients.All.addMessage(JsonConvert.SerializeObject(new { ClientId = RalriDexIdentity.Instance.Id.ToString() }));
        }

        public void GetMPTVersion()
        {
            // Reports the version of the host executable's entry assembly.
            this.Clients.All.addMessage(JsonConvert.SerializeObject(new { MptVersion = Assembly.GetEntryAssembly().GetName().Version.ToString() }));
        }

        public override Task OnConnected()
        {
            RalriDexLogger.Log(LogLevel.Debug, "Client connected: " + Context.ConnectionId);
            return base.OnConnected();
        }

        public override Task OnDisconnected(bool stopCalled)
        {
            RalriDexLogger.Log(LogLevel.Debug, "Client disconnected: " + Context.ConnectionId);
            return base.OnDisconnected(stopCalled);
        }
    }
}
