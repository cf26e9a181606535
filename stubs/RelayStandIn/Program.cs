// Stand-in for the relay service that RalriDexClient connects to, and for the update-check API
// behind telritraApiUrl; neither can be had here. A SignalR 2 hub "RelayHub", self-hosted with OWIN,
// passes messages between the members of a group (a browser's id), and GET /api/mpt/check?version=V
// answers whether V is older than the latest version given on the command line.
// Usage: mono RelayStandIn.exe http://localhost:8090/ LATEST_VERSION
using System;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json;
using Owin;

namespace RelayStandIn
{
    public class RelayHub : Hub
    {
        public Task JoinGroup(string groupId) => Groups.Add(Context.ConnectionId, groupId);

        public void Send(string groupId, string name, object message) => Clients.OthersInGroup(groupId).Send(name, message);

        public void GetPrintersInformation(string groupId) => Clients.OthersInGroup(groupId).GetPrintersInformation(groupId);

        public void SendPrinterList(string browserId, string printerData) => Clients.OthersInGroup(browserId).SendPrinterList(printerData);
    }

    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            app.Map("/api/mpt/check", check => check.Run(context =>
            {
                bool needUpdate = Version.TryParse(context.Request.Query["version"], out Version asked) && asked < Program.LatestVersion;
                context.Response.ContentType = "application/json";
                return context.Response.WriteAsync(JsonConvert.SerializeObject(new
                {
                    NeedUpdate = needUpdate,
                    Message = needUpdate ? "Version " + Program.LatestVersion + " is available." : ""
                }));
            }));
            app.MapSignalR();
        }
    }

    public static class Program
    {
        internal static Version LatestVersion;

        public static void Main(string[] args)
        {
            LatestVersion = Version.Parse(args[1]);
            // Mono makes the user's data protection key on first use, and two connections negotiating at
            // once can each make one, so that one's token fails (400) with the other's key: made here first.
            ProtectedData.Protect(new byte[1], null, DataProtectionScope.CurrentUser);
            using (WebApp.Start<Startup>(args[0]))
            {
                Console.WriteLine("Relay stand-in on " + args[0] + ", latest version " + LatestVersion);
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
