/*
 * Helpers for integration tests that drive the program and check what reaches the printers and the
 * log. They resolve shared static paths once, patch Mono's loaded App.config through reflection,
 * and poll conditions until a timeout. A test first takes a snapshot with PdfFiles or LabelLength,
 * then triggers a print, then passes that snapshot to WaitForNewPdf or WaitForLabelBytes to find
 * only the new output.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Newtonsoft.Json.Linq;
using PdfiumViewer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RalriDex.Tests
{
    public static class TestSupport
    {
        /// <summary>
        /// Goes five directory levels up from the test binaries' directory.
        /// </summary>
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../.."));
        public static readonly string PdfOutput = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "PDF");
        public static readonly string LabelOutput = Environment.GetEnvironmentVariable("LABEL_OUTPUT") ?? "/tmp/label-printer.out";
        /// <summary>
        /// Read once during type initialization, so a missing file makes every use of TestSupport
        /// throw.
        /// </summary>
        public static readonly byte[] TwoPagePdf = File.ReadAllBytes(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data/two-pages.pdf"));

        /// <summary>Changes a setting of the program's App.config in Mono's loaded configuration.</summary>
        public static void SetAppSetting(string key, string value)
        {
            _ = ConfigurationManager.AppSettings; // loads the configuration changed below
            object configSystem = typeof(ConfigurationManager).GetField("configSystem", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var configuration = (Configuration)configSystem.GetType().GetField("cfg", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(configSystem);
            // The key must already exist in App.config, because the indexer returns null for an
            // unknown key.
            configuration.AppSettings.Settings[key].Value = value;
        }

        public static bool WaitFor(Func<bool> condition, int seconds = 60)
        {
            var watch = Stopwatch.StartNew();
            while (watch.Elapsed.TotalSeconds < seconds)
            {
                if (condition()) return true;
                Thread.Sleep(250);
            }
            // Checks once more after the timeout, so a condition that became true during the last
            // sleep still counts.
            return condition();
        }

        /// <summary>The payload a web page sends; each page's bytes as a list of numbers.</summary>
        public static JObject Payload(string docType, string printerName, params byte[][] pages) =>
            JObject.FromObject(new
            {
                docType,
                printerName,
                documentName = "test-" + Guid.NewGuid().ToString("N"),
                pages = pages.Select(page => page.Select(b => (int)b))
            });

        public static string[] PdfFiles() => Directory.Exists(PdfOutput) ? Directory.GetFiles(PdfOutput, "*.pdf") : new string[0];

        /// <summary>Waits for cups-pdf to write one more PDF than before, and answers its page count.</summary>
        public static int WaitForNewPdf(string[] before)
        {
            int pages = -1;
            Assert.True(WaitFor(() =>
            {
                // Only files missing from the snapshot count, so the snapshot must be taken before
                // printing.
                string file = PdfFiles().Except(before).FirstOrDefault();
                if (file == null) return false;
                try
                {
                    using (var stream = File.OpenRead(file))
                    using (PdfDocument pdf = PdfDocument.Load(stream))
                    {
                        pages = pdf.PageCount;
                    }
                    return true;
                }
                catch (Exception)
                {
                    // The PDF may still be partly written, so a failed load is retried until the
                    // timeout.
                    return false;
                }
            }), "cups-pdf wrote no PDF");
            return pages;
        }

        public static long LabelLength() => File.Exists(LabelOutput) ? new FileInfo(LabelOutput).Length : 0;

        /// <summary>Waits until the label printer has received count more bytes, and answers them.</summary>
        public static byte[] WaitForLabelBytes(long before, int count)
        {
            // The result is ignored, so after a timeout whatever bytes arrived are still returned.
            WaitFor(() => LabelLength() >= before + count);
            // Gives the writer time to finish. Every byte after the snapshot is returned, which
            // can exceed count: with before 100, count 20 and a 130-byte file, 30 bytes come back.
            Thread.Sleep(1000);
            // FileShare.ReadWrite lets the file open while the writer still holds it.
            using (var stream = new FileStream(LabelOutput, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                stream.Position = before;
                var received = new MemoryStream();
                stream.CopyTo(received);
                return received.ToArray();
            }
        }

        public static string LogText(string directory)
        {
            string path = Path.Combine(directory, "RalriDex.log");
            // A missing log reads as empty text instead of throwing.
            if (!File.Exists(path)) return string.Empty;
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
    }
}
