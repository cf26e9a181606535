/*
 * Sends documents to local printers in two ways. PrintPDF drives a System.Drawing PrintDocument
 * whose pages come from the document's PDFPrinterHelper, either through a PrintDocument the helper
 * builds or through the PrintPDFPage handler. PrintDataMax instead pushes each page's raw bytes
 * straight to the Windows spooler through the winspool calls in SendBytesToPrinter. Both paths
 * keep the job's Document in CurrentDoc, which the handlers read, and both finish in EndPrint,
 * which flags the document as printed and sets DocumentStore's WaitFlag. PrinterTester separately
 * launches the Windows printer UI's test-page command for a named printer.
 */
using RalriDex.BusinessLogic;
using RalriDex.Core.Models;
using RalriDex.Logging;
using NLog;
using System;
using System.Configuration;
using System.Drawing.Printing;
using System.Linq;
using System.Printing;
using System.Runtime.InteropServices;

namespace RalriDex.BuisnessLogic
{
    /// <summary>
    /// Holds one PrintDocument at a time: each PrintPDF or PrintDataMax call replaces printDocument
    /// and CurrentDoc, so an instance works on one job at a time.
    /// </summary>
    internal class PrinterManager : IDisposable
    {
        /// <summary>
        /// Static, so it is shared by every instance and PrintPDF jobs run one after another across
        /// the whole process; PrintDataMax does not take it.
        /// </summary>
        static readonly object padlock = new object();
        /// <summary>
        /// Document of the job in progress; PrintPDFPage, EndPrint and the SendBytesToPrinter log
        /// line all read it, so it must be set before any printing starts.
        /// </summary>
        Document CurrentDoc;
        private PrintDocument printDocument;
        /// <summary>
        /// One-based counter of the next page PrintPDFPage renders; PrintPDF resets it to 1 for
        /// each job.
        /// </summary>
        private int PageIndex = 1;
        /// <summary>
        /// Read once when the type initializes; a missing setting gives false because
        /// Convert.ToBoolean returns false for a null string, while text other than true or false
        /// throws during type initialization.
        /// </summary>
        public static readonly bool usePDFiumPrintHandling = Convert.ToBoolean(ConfigurationManager.AppSettings["UsePDFiumPrintHandling"]);

        /// <summary>
        /// ANSI ("A") winspool entry points used by SendBytesToPrinter; string arguments such as
        /// the printer name are marshalled as ANSI strings.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "OpenPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool OpenPrinter([MarshalAs(UnmanagedType.LPStr)] string szPrinter, out IntPtr hPrinter, IntPtr pd);

        [DllImport("winspool.Drv", EntryPoint = "ClosePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool ClosePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartDocPrinterA", SetLastError = true, CharSet = CharSet.Ansi, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool StartDocPrinter(IntPtr hPrinter, Int32 level, [In, MarshalAs(UnmanagedType.LPStruct)] DOCINFOA di);

        [DllImport("winspool.Drv", EntryPoint = "EndDocPrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool EndDocPrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "StartPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool StartPagePrinter(IntPtr hPrinter);

        [DllImport("winspool.Drv", EntryPoint = "EndPagePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool EndPagePrinter(IntPtr hPrinter);

        /// <summary>
        /// Copies dwCount bytes from unmanaged memory into the open job; dwWritten receives the
        /// number of bytes accepted.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "WritePrinter", SetLastError = true, ExactSpelling = true, CallingConvention = CallingConvention.StdCall)]
        private static extern bool WritePrinter(IntPtr hPrinter, IntPtr pBytes, Int32 dwCount, out Int32 dwWritten);
        [System.Runtime.InteropServices.DllImport("winspool.drv", CharSet = System.Runtime.InteropServices.CharSet.Auto, SetLastError = true)]
        public static extern bool GetDefaultPrinter(System.Text.StringBuilder pszBuffer, ref int size);

        // Structure and API declarations:
        [StructLayout(LayoutKind.Sequential)]
        private class DOCINFOA
        {
            /// <summary>
            /// Laid out sequentially to match the Win32 DOC_INFO_1 record that StartDocPrinter
            /// takes at level 1; SendBytesToPrinter leaves pOutputFile null and sets pDataType to
            /// "RAW", so the bytes go to the printer without driver processing.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDocName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pOutputFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDataType;
        }

        public PrinterManager()
        {
        }

        /// <summary>
        /// Runs Dispose when the instance is collected, so the last PrintDocument is released even
        /// without an explicit Dispose call.
        /// </summary>
        ~PrinterManager()
        {
            Dispose();
        }

        /// <summary>
        /// Disposes the PrintDocument from the latest PrintPDF or PrintDataMax call; before any
        /// print call it does nothing.
        /// </summary>
        public void Dispose()
        {
            if (printDocument != null)
            {
                printDocument.Dispose();
            }
        }

        /// <summary>
        /// Prints a PDF document, either through PDFium or page by page
        /// </summary>
        /// <param name="doc"></param>
        public void PrintPDF(Document doc)
        {

            try
            {
                RalriDexLogger.Log(LogLevel.Debug, "Started PRINTPDF " + doc.DocumentName + ": printerName: " + doc.PrinterName);
                // PrintDocument.Print below blocks until the job is spooled, so this lock covers
                // the whole job, keeping CurrentDoc, PageIndex and printDocument from being mixed
                // between two concurrent jobs.
                lock (padlock)
                {
                    RalriDexLogger.Log(LogLevel.Debug, "PRINT-PDF-8 " + doc.DocumentName + ": printerName: " + doc.PrinterName);
                    CurrentDoc = doc;

                    // Reset before Print, so the first PrintPage event renders page index 0.
                    PageIndex = 1;

                    // With PDFium handling, the helper supplies the PrintDocument and PrintPDFPage
                    // is not attached below; otherwise a plain PrintDocument is filled page by
                    // page by PrintPDFPage. If PDFPrinterHelper is another type, the "as" cast
                    // yields null, the call throws, and the outer catch logs it.
                    if (usePDFiumPrintHandling)
                    {
                        this.printDocument = (CurrentDoc.PDFPrinterHelper as PDFPrinterHelper).CreatePrintDocument();
                    }
                    else
                    {
                        this.printDocument = new PrintDocument();
                    }

                    printDocument.DocumentName = doc.DocumentName;

                    //sometime when printing from profile no printer name supplied, then use the printer in doc payload
                    // Only an installed printer's name is taken here: Mono's PrinterSettings throws for
                    // any other, such as "DEFAULT", which is resolved below.
                    if (PrinterSettings.InstalledPrinters.Cast<string>().Contains(doc.PrinterName))
                    {
                        printDocument.PrinterSettings.PrinterName = doc.PrinterName;
                    }

                    // Only orientation is taken from the document's preferences; margins are
                    // forced to zero afterwards regardless.
                    ConfigurePrinterFromPreferences(doc, printDocument);
                    //Remove the extra space on the edges

                    printDocument.DefaultPageSettings.Margins.Left = 0;
                    printDocument.DefaultPageSettings.Margins.Top = 0;
                    printDocument.DefaultPageSettings.Margins.Right = 0;
                    printDocument.DefaultPageSettings.Margins.Bottom = 0;
                    // With every margin at zero and OriginAtMargins set, page drawing coordinates
                    // start at the margin position, which is now zero on each side.
                    printDocument.OriginAtMargins = true;
                    // StandardPrintController prints without the progress dialog that the default
                    // controller shows.
                    printDocument.PrintController = new StandardPrintController();

                    //Print Document
                    LocalPrintServer ps = new LocalPrintServer();
                    PrintQueue pdQueue = null;
                    // The literal name "DEFAULT", in any case, selects the system default queue.
                    // Any other name must match the FullName of a local or connected queue
                    // exactly, case included, and no match leaves pdQueue null.
                    if (!string.IsNullOrEmpty(doc.PrinterName) && doc.PrinterName.ToUpperInvariant() == "DEFAULT")
                    {
                        pdQueue = ps.DefaultPrintQueue;
                    }
                    else
                    {
                        pdQueue = ps.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections })
                              .FirstOrDefault(x => x.FullName == doc.PrinterName);
                    }

                    //Verify Printer name is valid
                    if (pdQueue != null)
                    {
                        RalriDexLogger.Log(LogLevel.Debug, "PrintPDF Printer found " + doc.DocumentName + ": printerName: " + doc.PrinterName);
                        // Both the PrintDocument and doc take the queue's FullName, so a "DEFAULT"
                        // request is rewritten to the real printer name in doc and in the log
                        // lines that follow.
                        printDocument.PrinterSettings.PrinterName = pdQueue.FullName;
                        doc.PrinterName = pdQueue.FullName;
                        if (!usePDFiumPrintHandling)
                        {
                            printDocument.PrintPage += PrintPDFPage;
                        }

                        // Attached only when a queue is found, so when the printer is unknown the
                        // document stays unprinted and WaitFlag is not set by this call.
                        printDocument.EndPrint += EndPrint;
                        RalriDexLogger.Log(LogLevel.Info, "Started Internal-printing document: " + doc.DocumentName + ": printerName: " + doc.PrinterName);
                        // Synchronous: the PrintPage and EndPrint handlers run during this call,
                        // before the "Finished" log line.
                        printDocument.Print();
                        RalriDexLogger.Log(LogLevel.Info, "Finished Internal-printing document: " + doc.DocumentName + ": printerName: " + doc.PrinterName);

                    }
                    else
                    {
                        RalriDexLogger.Log(LogLevel.Debug, "PrintPDF Printer could not be found " + doc.DocumentName + ": printerName: " + doc.PrinterName);
                        RalriDexLogger.Log(LogLevel.Error, "PrintPDF Printer could not be found " + doc.DocumentName + ": printerName: " + doc.PrinterName);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures are logged and not rethrown, so the method returns normally either way;
                // if EndPrint never ran, the document stays unprinted.
                RalriDexLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Sends each entry of doc.Pages to the spooler as its own RAW job, then calls EndPrint
        /// directly because no PrintDocument printing takes place. The PrintDocument only carries
        /// the document name, printer name and copy count into SendBytesToPrinter; a null
        /// PrinterName keeps the PrintDocument's default printer. No lock is taken here.
        /// </summary>
        public void PrintDataMax(Document doc)
        {
            try
            {
                CurrentDoc = doc;
                //Print Document
                printDocument = new PrintDocument();

                printDocument.DocumentName = doc.DocumentName;
                if (doc.PrinterName != null)
                {
                    printDocument.PrinterSettings.PrinterName = doc.PrinterName;
                }

                //Remove the extra space on the edges
                printDocument.DefaultPageSettings.Margins.Left = 0;
                printDocument.DefaultPageSettings.Margins.Top = 0;
                printDocument.DefaultPageSettings.Margins.Right = 0;
                printDocument.DefaultPageSettings.Margins.Bottom = 0;
                printDocument.OriginAtMargins = true;
                printDocument.PrintController = new StandardPrintController();

                foreach (var pageData in CurrentDoc.Pages)
                {
                    // Each page is copied into a fresh CoTaskMem block of pageData.Count bytes,
                    // the length WritePrinter then sends, and the block is freed once the page has
                    // been sent.
                    int count = pageData.Count;
                    IntPtr unmanagedPointer = Marshal.AllocCoTaskMem(count);
                    Marshal.Copy(pageData.ToArray(), 0, unmanagedPointer, count);

                    RalriDexLogger.Log(LogLevel.Info, "PrintDataMax: Started Internal-printing document: SendBytesToPrinter " + doc.DocumentName + ": printerName: " + doc.PrinterName);
                    // The bool result is not checked, so a page that fails to send does not stop
                    // later pages or the final EndPrint.
                    SendBytesToPrinter(printDocument, unmanagedPointer, count);
                    RalriDexLogger.Log(LogLevel.Info, "PrintDataMax: Finished Internal-printing document: SendBytesToPrinter " + doc.DocumentName + ": printerName: " + doc.PrinterName);

                    //Free the unmanaged memory.
                    Marshal.FreeCoTaskMem(unmanagedPointer);
                    RalriDexLogger.Log(LogLevel.Debug, "PrintDataMax: Finished Internal-printing  Free the unmanaged memory document: SendBytesToPrinter " + doc.DocumentName + ": printerName: " + doc.PrinterName);
                }

                // The event arguments are passed as placeholders because EndPrint reads neither of
                // them.
                EndPrint(this, null);
            }
            catch (Exception ex)
            {
                RalriDexLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Opens the printer named in printDocument, starts one RAW document and one page, and
        /// writes the same buffer once for each of PrinterSettings.Copies. It then ends the page
        /// and the document and closes the printer in reverse order, each close running only if its
        /// open succeeded. The result is the return value of the last WritePrinter call, so with
        /// Copies = 3 it reports the third write; it stays false if any open step fails or the copy
        /// count is zero.
        /// </summary>
        public bool SendBytesToPrinter(PrintDocument printDocument, IntPtr pBytes, Int32 dwCount)
        {
            Int32 dwWritten = 0;
            bool success = false; // Assume failure unless you specifically succeed.
            try
            {
                IntPtr hPrinter = new IntPtr(0);
                DOCINFOA di = new DOCINFOA();
                di.pDocName = printDocument.DocumentName;
                di.pDataType = "RAW";

                // Open the printer.
                if (OpenPrinter(printDocument.PrinterSettings.PrinterName.Normalize(), out hPrinter, IntPtr.Zero))
                {
                    // Start a document.
                    if (StartDocPrinter(hPrinter, 1, di))
                    {
                        // Start a page.
                        if (StartPagePrinter(hPrinter))
                        {
                            var copies = printDocument.PrinterSettings.Copies;
                            for (int copy = 0; copy < copies; copy++)
                            {
                                // Write your bytes.
                                success = WritePrinter(hPrinter, pBytes, dwCount, out dwWritten);
                            }
                            EndPagePrinter(hPrinter);
                        }
                        EndDocPrinter(hPrinter);
                    }
                    ClosePrinter(hPrinter);
                }
                return success;

            }
            catch (Exception ex)
            {
                RalriDexLogger.LogException(ex);
                return success;
            }
            finally
            {
                // Runs on every exit path, including after a caught exception, and reads
                // CurrentDoc, so CurrentDoc must be set before this method is called.
                RalriDexLogger.Log(LogLevel.Debug, string.Format("SendBytesToPrinter: {0}: Result: {1}", CurrentDoc.DocumentName, success));
            }
        }

        /// <summary>
        /// PrintPage handler that renders page PageIndex - 1 through the helper, so the first event
        /// draws page 0, the second page 1, and so on. It never sets ev.HasMorePages itself, so
        /// whether more pages follow depends on what the helper leaves there. If rendering throws,
        /// the exception is logged and PageIndex is not advanced.
        /// </summary>
        private void PrintPDFPage(object _, PrintPageEventArgs ev)
        {
            try
            {
                var pageNumber = PageIndex - 1;
                (CurrentDoc.PDFPrinterHelper as PDFPrinterHelper).PrintPage(pageNumber, ev);
                PageIndex++;
            }
            catch (Exception ex)
            {
                RalriDexLogger.LogException(ex);
            }
        }

        /// <summary>
        /// Raised by the PrintDocument after the last page and called directly by PrintDataMax;
        /// both arguments are ignored.
        /// </summary>
        private void EndPrint(object _, PrintEventArgs ev)
        {
            CurrentDoc.IsPrinted = true;
            DocumentStore.Instance.WaitFlag.Set();
        }

        /// <summary>
        /// Keeps the PrintDocument's defaults when doc has no PrintSettings; otherwise LANDSCAPE
        /// gives landscape and any other orientation gives portrait.
        /// </summary>
        private void ConfigurePrinterFromPreferences(Document doc, PrintDocument printDocument)
        {
            if (doc.PrintSettings == null)
            {
                return;
            }

            printDocument.DefaultPageSettings.Landscape = doc.PrintSettings.Orientation == Orientation.LANDSCAPE;
        }
    }

    /// <summary>
    /// Holds a printer name and asks the Windows printer UI to print a test page on it.
    /// </summary>
    public class PrinterTester
    {
        private string name;

        public PrinterTester(string printerName)
        {
            name = printerName;
        }

        /// <summary>
        /// Builds RUNDLL32 PRINTUI.DLL,PrintUIEntry /k /n "name", where /k prints a test page.
        /// Double quotes are stripped so the name stays a single quoted argument, turning My
        /// "Laser" into /n "My Laser", and a null name becomes an empty one. WshShell.Run does not
        /// wait by default, so Success is returned whatever the command does.
        /// </summary>
        public PrinterStatusCode PrintTestPage()
        {
            var wsh = new IWshRuntimeLibrary.WshShell();
            string commandLine = "RUNDLL32 PRINTUI.DLL,PrintUIEntry /k /n \"" + (name ?? string.Empty).Replace("\"", string.Empty) + "\"";

            wsh.Run(commandLine);
            return PrinterStatusCode.Success;
        }
    }

}
