/*
 * Checks RalriDexClient against the relay hub from a web page's side. A Page connects to RelayHub,
 * joins a browser group and collects SendPrinterList replies, while the client under test runs
 * inside the test process. The tests cover a printer request and a print job passed through the
 * relay, the client's thread use while its relay cannot be reached, and joining several groups
 * from a list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Threading;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json.Linq;
using RalriDex.BusinessLogic;
using Xunit;

namespace RalriDex.Tests
{
    /// <summary>
    /// A web page's side of the stand-in relay (stubs/hosts.sh) and a RalriDexClient in its group.
    /// </summary>
    public class RelayTests
    {
        /// <summary>
        /// The page and the client both use the relay address from the tests' app config.
        /// </summary>
        private static readonly string RelayUrl = ConfigurationManager.AppSettings["RelayServiceURL"];

        private class Page : IDisposable
        {
            private readonly HubConnection connection = new HubConnection(RelayUrl);
            public readonly IHubProxy Relay;
            public readonly BlockingCollection<string> PrinterLists = new BlockingCollection<string>();

            public Page(string browserId)
            {
                Relay = connection.CreateHubProxy("RelayHub");
                // Replies are queued so that GetPrintersInformation can wait for them with a
                // timeout.
                Relay.On<string>("SendPrinterList", PrinterLists.Add);
                connection.Start().Wait();
                // JoinGroup puts this page's connection into the browserId group, the same id the
                // client is given.
                Relay.Invoke("JoinGroup", browserId).Wait();
            }

            /// <summary>Asks the group for its printers until the program, once joined, answers.</summary>
            public JObject GetPrintersInformation(string browserId)
            {
                string printerData = null;
                Assert.True(TestSupport.WaitFor(() =>
                {
                    // The request is sent again each round, because one sent before the client has
                    // joined the group gets no answer; each round waits up to a second for a
                    // reply.
                    Relay.Invoke("GetPrintersInformation", browserId).Wait();
                    return PrinterLists.TryTake(out printerData, 1000);
                }, 30), "no SendPrinterList from group " + browserId);
                return JObject.Parse(printerData);
            }

            public void Dispose() => connection.Stop();
        }

        [Fact]
        public void JobAndPrinterRequestComeThroughTheRelay()
        {
            string browserId = Guid.NewGuid().ToString();
            // The client object is not kept; the test sees it only through the relay.
            new RalriDexClient(RelayUrl, browserId);
            using (var page = new Page(browserId))
            {
                JObject information = page.GetPrintersInformation(browserId);
                Assert.StartsWith("de305d54-", information["ClientId"].ToString());
                Assert.Contains("\"PDF\"", information["Printers"].ToString());

                byte[] label = { 0x02, (byte)'R', (byte)'1' };
                long before = TestSupport.LabelLength();
                // Send is relayed to the group as a print job, so the label bytes must then show
                // up on the Label queue.
                page.Relay.Invoke("Send", browserId, "page", TestSupport.Payload("DATAMAX", "Label", label)).Wait();
                Assert.Equal(label, TestSupport.WaitForLabelBytes(before, label.Length));
            }
        }

        /// <summary>The fewest pool threads at work over two seconds.</summary>
        private static int BusyPoolThreads() => Enumerable.Range(0, 8).Min(_ =>
        {
            Thread.Sleep(250);
            ThreadPool.GetMaxThreads(out int max, out int _);
            ThreadPool.GetAvailableThreads(out int available, out int _);
            return max - available;
        });

        [Fact]
        public void ClientOfAnUnreachableRelayHoldsNoThreadUntilItsNextAttempt()
        {
            int before = BusyPoolThreads();
            // Nothing is expected to listen on port 9 of localhost, so the client keeps failing to
            // connect and retrying.
            new RalriDexClient("http://localhost:9/", Guid.NewGuid().ToString());
            Thread.Sleep(3000);
            // One extra busy thread over the baseline is tolerated, for an attempt that happens to
            // run while sampling.
            Assert.InRange(BusyPoolThreads(), 0, before + 1);
        }

        [Fact]
        public void ClientOfAGroupListJoinsEachNonBlankGroup()
        {
            string first = Guid.NewGuid().ToString(), second = Guid.NewGuid().ToString();
            // The list mixes an empty entry and a whitespace-only entry with two ids; only the two
            // ids must become groups, and each is answered on its own.
            new RalriDexClient(RelayUrl, new StringCollection { "", first, " ", second });
            using (var firstPage = new Page(first))
            using (var secondPage = new Page(second))
            {
                Assert.NotNull(firstPage.GetPrintersInformation(first)["ClientId"]);
                Assert.NotNull(secondPage.GetPrintersInformation(second)["ClientId"]);
            }
        }
    }
}
