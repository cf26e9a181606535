/*
 * Drives the running program through its SignalR hub and checks what can be seen from outside:
 * replies to hub calls, new PDF files, bytes that reach the Label queue, and log entries. All
 * tests share the one program that ProgramFixture starts, so each test compares against a baseline
 * taken just before its call. One test instead starts a second copy from a copied folder with an
 * altered config, to see the program exit when it can neither host its hub nor join the relay.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Xml.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace RalriDex.Tests
{
    [Collection("Program")]
    public class ProgramHubTests
    {
        private readonly ProgramFixture program;

        public ProgramHubTests(ProgramFixture program)
        {
            this.program = program;
        }

        /// <summary>
        /// A second copy finds the hub's address taken by the fixture's program, and its relay
        /// address is one that the SignalR client refuses.
        /// </summary>
        [Fact]
        public void ProgramClosesWhenNeitherTheHubNorTheRelayClientStarts()
        {
            // The second copy gets its own folder and config file; only the relay address is
            // changed, by appending a query string, while the hub address stays the one already
            // taken.
            string directory = Path.Combine(Path.GetTempPath(), "RalriDex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(directory);
            foreach (string file in Directory.GetFiles(ProgramFixture.ExeDirectory))
                File.Copy(file, Path.Combine(directory, Path.GetFileName(file)));
            string configPath = Path.Combine(directory, "RalriDex.exe.config");
            XDocument config = XDocument.Load(configPath);
            XElement relay = config.Descendants("add").Single(add => (string)add.Attribute("key") == "RelayServiceURL");
            relay.SetAttributeValue("value", (string)relay.Attribute("value") + "?group=1");
            config.Save(configPath);

            using (Process second = Process.Start(new ProcessStartInfo("mono", Path.Combine(directory, "RalriDex.exe")) { UseShellExecute = false }))
            {
                // Waits up to a minute for the exit, and kills the process if it is still alive so
                // that it does not outlive the test.
                bool closed = second.WaitForExit(60000);
                if (!closed) second.Kill();
                Assert.True(closed, "RalriDex kept running without a hub or a relay client");
            }
            // The second copy logs beside its own exe, so the log is read from the temporary
            // folder.
            Assert.Contains("Relay client failed to start", TestSupport.LogText(directory));
            Directory.Delete(directory, true);
        }

        [Fact]
        public void GetLocalPrinterListAnswersTheCupsQueues()
        {
            // The reply is a JSON array of queue names; PDF and Label are the queues the other
            // tests print to.
            var printers = JsonConvert.DeserializeObject<string[]>(program.Call("GetLocalPrinterList"));
            Assert.Contains("PDF", printers);
            Assert.Contains("Label", printers);
        }

        [Fact]
        public void GetClientIdAnswersTheSameIdFromTheMacAddress()
        {
            string first = JObject.Parse(program.Call("GetClientId"))["ClientId"].ToString();
            string second = JObject.Parse(program.Call("GetClientId"))["ClientId"].ToString();
            Assert.Equal(first, second);
            // The id must be stable across calls, start with a fixed prefix and end in twelve hex
            // digits. PhysicalAddress.ToString gives a MAC without separators, such as
            // 0242AC110002, lowered here to match one of this machine's MACs.
            Assert.StartsWith("de305d54-75b4-431b-adb2-", first);
            var macs = NetworkInterface.GetAllNetworkInterfaces().Select(i => i.GetPhysicalAddress().ToString().ToLowerInvariant());
            Assert.Contains(first.Substring(first.Length - 12), macs);
        }

        [Fact]
        public void GetMPTVersionAnswersTheExeVersion()
        {
            Assert.Equal("1.0.0.0", JObject.Parse(program.Call("GetMPTVersion"))["MptVersion"].ToString());
        }

        /// <summary>
        /// The stand-in update API (stubs/hosts.sh, RELAY_LATEST_VERSION above 1.0.0.0 in the tests)
        /// has a newer version, so the program's first check keeps its message for the page, once.
        /// </summary>
        [Fact]
        public void GetPrintersInformationCarriesTheUpdateMessageOnce()
        {
            string clientId = JObject.Parse(program.Call("GetClientId"))["ClientId"].ToString();
            JObject first = null;
            // The call is polled because the update check may not have finished yet; the
            // assignment inside the lambda keeps the last reply, so first is the one whose Message
            // was not empty.
            Assert.True(TestSupport.WaitFor(() => !string.IsNullOrEmpty((first = JObject.Parse(program.Call("GetPrintersInformation")))["Message"]?.ToString()), 30));
            Assert.Equal(clientId, first["ClientId"].ToString());
            Assert.Contains("PDF", JsonConvert.DeserializeObject<string[]>(first["Printers"].ToString()));
            // The ?? keeps Contains from receiving null when the variable is not set.
            Assert.Contains(Environment.GetEnvironmentVariable("RELAY_LATEST_VERSION") ?? "", first["Message"].ToString());
            // A second call must carry an empty Message, because the notice is handed out only
            // once.
            Assert.Equal("", JObject.Parse(program.Call("GetPrintersInformation"))["Message"].ToString());
        }

        [Theory]
        [InlineData("PDF")]
        [InlineData("DEFAULT")]
        public void SentPdfComesOutOfCupsPdf(string printerName)
        {
            string[] before = TestSupport.PdfFiles();
            // Both the named PDF queue and DEFAULT must produce one new file of two pages, the
            // count that WaitForNewPdf returns.
            program.Hub.Invoke("Send", "page", TestSupport.Payload("PDF", printerName, TestSupport.TwoPagePdf)).Wait();
            Assert.Equal(2, TestSupport.WaitForNewPdf(before));
        }

        [Fact]
        public void SentLabelPagesReachTheLabelPrinterEachOnce()
        {
            byte[] first = { 0x02, (byte)'L', 0x0D, (byte)'1', (byte)'A' };
            byte[] second = { 0x02, (byte)'E', 0x0D };
            long before = TestSupport.LabelLength();
            program.Hub.Invoke("Send", "page", TestSupport.Payload("DATAMAX", "Label", first, second)).Wait();
            // The pages must arrive in order, concatenated and each only once; only bytes written
            // after the length taken beforehand are compared.
            Assert.Equal(first.Concat(second).ToArray(), TestSupport.WaitForLabelBytes(before, first.Length + second.Length));
        }

        [Fact]
        public void PdfForAnUnknownPrinterPrintsNothingAndIsLogged()
        {
            string[] before = TestSupport.PdfFiles();
            JObject payload = TestSupport.Payload("PDF", "NoSuchPrinter", TestSupport.TwoPagePdf);
            program.Hub.Invoke("Send", "page", payload).Wait();
            // The log line names the job by the payload's documentName field.
            Assert.True(TestSupport.WaitFor(() => TestSupport.LogText(ProgramFixture.ExeDirectory)
                .Contains("PrintPDF Printer could not be found " + payload["documentName"])));
            // The three-second pause gives a late PDF time to appear before the folder is compared
            // with the baseline.
            System.Threading.Thread.Sleep(3000);
            Assert.Empty(TestSupport.PdfFiles().Except(before));
        }
    }
}
