/*
 * Exercises the printing code in-process rather than through the hub. It covers PrintHelper with
 * the pdfium path switched on, PDFPrinterHelper's page handler called twice for the same page, the
 * DocumentStore's cleanup after a print, and PrinterTester's test page. Results are checked
 * through TestSupport, as new PDF files or as bytes appended to the label queue's output.
 */
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Reflection;
using RalriDex.BuisnessLogic;
using RalriDex.Core.Models;
using Xunit;

namespace RalriDex.Tests
{
    public class PrintingTests
    {
        [Fact]
        public void PdfPrintsThroughPdfiumPrintHandling()
        {
            // usePDFiumPrintHandling is a static field of PrinterManager found by name through
            // reflection, so renaming it breaks this test at run time rather than at compile time.
            FieldInfo usePdfium = typeof(PrintHelper).Assembly.GetType("RalriDex.BuisnessLogic.PrinterManager").GetField("usePDFiumPrintHandling");
            string[] before = TestSupport.PdfFiles();
            usePdfium.SetValue(null, true);
            try
            {
                PrintHelper.Print(TestSupport.Payload("PDF", "PDF", TestSupport.TwoPagePdf), "pdfium");
            }
            finally
            {
                // The field is reset in finally because it is static; left true, it would send
                // every later print in this process down the pdfium path.
                usePdfium.SetValue(null, false);
            }
            // The two-page test PDF must come out as one new file of two pages.
            Assert.Equal(2, TestSupport.WaitForNewPdf(before));
        }

        [Fact]
        public void FirstPagePrintsAgainAfterItWasPrinted()
        {
            // PrintPage is a private instance method; it is invoked with a page index and event
            // args, as a print document would raise them for each page.
            MethodInfo printPage = typeof(PDFPrinterHelper).GetMethod("PrintPage", BindingFlags.NonPublic | BindingFlags.Instance);
            using (var helper = new PDFPrinterHelper())
            using (var paper = new Bitmap(850, 1100))
            using (Graphics graphics = Graphics.FromImage(paper))
            {
                helper.LoadPDFDocument(new MemoryStream(TestSupport.TwoPagePdf), out bool _);
                // The bounds are a Letter page at 100 units per inch, 8.5 by 11 inches giving 850
                // by 1100, drawn onto a bitmap of the same size.
                var ev = new PrintPageEventArgs(graphics, new Rectangle(0, 0, 850, 1100), new Rectangle(0, 0, 850, 1100), new PageSettings());
                printPage.Invoke(helper, new object[] { 0, ev });
                // Printing page 0 a second time must still report more pages, since the document
                // has two.
                printPage.Invoke(helper, new object[] { 0, ev });
                Assert.True(ev.HasMorePages);
            }
        }

        [Fact]
        public void DocumentStoreDropsPrintedAndExpiredDocuments()
        {
            var waiting = new Document { DocumentName = "waiting" };
            // Stored 21 minutes ago, this document is expected to count as expired, while waiting
            // keeps its fresh time stamp.
            var expired = new Document { DocumentName = "expired", StoredTimeStamp = DateTime.Now.AddMinutes(-21) };
            DocumentStore.Instance.Documents.Add(waiting);
            DocumentStore.Instance.Documents.Add(expired);
            long before = TestSupport.LabelLength();
            var label = TestSupport.Payload("DATAMAX", "Label", new byte[] { 0x02, (byte)'E' });
            // Printing a label triggers the store's cleanup; the label bytes are awaited first so
            // that the print has finished.
            PrintHelper.Print(label, "printed");
            TestSupport.WaitForLabelBytes(before, 2);

            // Only waiting may remain: the printed label and the expired document must both be
            // gone within the wait.
            Assert.True(TestSupport.WaitFor(() => !DocumentStore.Instance.Documents.Any(d => d.DocumentName != "waiting"), 10));
            Assert.Contains(waiting, DocumentStore.Instance.Documents);
            // The store is a process-wide singleton, so the test removes its own entry.
            DocumentStore.Instance.Documents.Remove(waiting);
        }

        [Fact]
        public void TestPagePrintsOnThePrinter()
        {
            string[] before = TestSupport.PdfFiles();
            // PrintTestPage must return Success, and the page must also appear as a new PDF from
            // the PDF queue.
            Assert.Equal(PrinterStatusCode.Success, new PrinterTester("PDF").PrintTestPage());
            Assert.True(TestSupport.WaitForNewPdf(before) > 0);
        }
    }
}
