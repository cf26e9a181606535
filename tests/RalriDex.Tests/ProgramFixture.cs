/*
 * Starts the built program as a separate Mono process once for every test in the Program
 * collection, then waits until its hub port accepts TCP connections. It then opens a SignalR
 * connection with a proxy for RalriDexHub. Messages that the hub pushes through addMessage are
 * queued, so Call can pair an invocation with the message that follows it. Dispose stops the
 * connection before killing the process.
 */
using System;
using System.Collections.Concurrent;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using Microsoft.AspNet.SignalR.Client;
using Xunit;

namespace RalriDex.Tests
{
    /// <summary>
    /// Runs RalriDex.exe as it is started (under Mono, on the display that stubs/hosts.sh gives),
    /// with a SignalR client of its hub at RalriDexURL.
    /// </summary>
    public class ProgramFixture : IDisposable
    {
        /// <summary>
        /// The Debug build output under the repository root; other tests copy it or read its log
        /// from here.
        /// </summary>
        public static readonly string ExeDirectory = Path.Combine(TestSupport.Root, "RalriDex/bin/Debug/net48");
        private readonly Process program;
        public readonly HubConnection Connection;
        public readonly IHubProxy Hub;
        /// <summary>
        /// Filled by the hub's addMessage callback; the blocking collection lets Call wait for the
        /// next message with a timeout.
        /// </summary>
        public readonly BlockingCollection<string> Messages = new BlockingCollection<string>();

        public ProgramFixture()
        {
            program = Process.Start(new ProcessStartInfo("mono", Path.Combine(ExeDirectory, "RalriDex.exe")) { UseShellExecute = false });
            var url = new Uri(ConfigurationManager.AppSettings["RalriDexURL"]);
            // A successful TCP connect to the host and port of RalriDexURL shows that the hub is
            // listening; a SocketException means it is not listening yet.
            Assert.True(TestSupport.WaitFor(() =>
            {
                try
                {
                    using (new TcpClient(url.Host, url.Port)) return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }), "RalriDex did not start its hub");
            Connection = new HubConnection(url.ToString());
            Hub = Connection.CreateHubProxy("RalriDexHub");
            Hub.On<string>("addMessage", Messages.Add);
            Connection.Start().Wait();
        }

        /// <summary>Calls a hub method and answers the addMessage that it sends back.</summary>
        public string Call(string method)
        {
            Hub.Invoke(method).Wait();
            // Takes the oldest queued message, waiting at most 30 seconds before failing.
            Assert.True(Messages.TryTake(out string message, TimeSpan.FromSeconds(30)), method + " sent no addMessage");
            return message;
        }

        public void Dispose()
        {
            Connection.Stop();
            program.Kill();
            // WaitForExit makes Dispose return only once the process has ended.
            program.WaitForExit();
        }
    }

    /// <summary>
    /// xUnit creates one ProgramFixture for all classes marked with the Program collection,
    /// disposes it after them, and runs those classes one after another rather than in parallel.
    /// </summary>
    [CollectionDefinition("Program")]
    public class ProgramCollection : ICollectionFixture<ProgramFixture>
    {
    }
}
