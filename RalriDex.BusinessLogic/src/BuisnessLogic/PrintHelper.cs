/*
 * Turns a JSON print job into a Document, records it in the shared DocumentStore and passes it to
 * the printer code for its type. PDFs are loaded and printed through PrinterManager, DATAMAX
 * labels also go through PrinterManager, and test-page requests go to PrinterTester. Any exception
 * is logged and not rethrown, so a bad job never reaches the caller.
 */
using RalriDex.Core.Models;
using RalriDex.Logging;
using Newtonsoft.Json.Linq;
using NLog;
using System;
using System.IO;

namespace RalriDex.BuisnessLogic
{
    /// <summary>
    /// Prints the documents that the hub and the relay client receive, one at a time on the
    /// message queue's thread.
    /// </summary>
    public static class PrintHelper
    {
        public static MessageQueue queue = MessageQueue.Instance;

        public static void Print(JObject fileToPrint, string fileName)
        {
            try
            {
                Document document = fileToPrint.ToObject<Document>();
                document.DocumentName = fileName;
                // The document is stored and WaitFlag is set before printing, so whatever waits on
                // the flag sees the job even if printing then throws.
                DocumentStore.Instance.Documents.Add(document);
                DocumentStore.Instance.WaitFlag.Set();

                switch (document.DocType)
                {
                    case DocumentType.PDF:
                        // Pages[0] holds the whole PDF file.
                        using (var printerManager = new PrinterManager())
                        using (var pdfPrinterHelper = new PDFPrinterHelper())
                        {
                            pdfPrinterHelper.LoadPDFDocument(new MemoryStream(document.Pages[0].ToArray()), out bool isLandscape);
                            // PrinterManager reads the loaded PDF through the document, and the
                            // helper is disposed at the end of the using block, so it is valid
                            // only during PrintPDF.
                            document.PDFPrinterHelper = pdfPrinterHelper;
                            // The orientation of the PDF's own page is used only when the job
                            // carried no settings; settings sent with the job win.
                            if (document.PrintSettings == null)
                            {
                                document.PrintSettings = new PrintSettings { Orientation = isLandscape ? Orientation.LANDSCAPE : Orientation.PORTRAIT };
                            }
                            printerManager.PrintPDF(document);
                        }
                        break;
                    case DocumentType.DATAMAX:
                        using (var printerManager = new PrinterManager())
                        {
                            printerManager.PrintDataMax(document);
                        }
                        break;
                    case DocumentType.REQUESTTESTPRINT:
                        new PrinterTester(document.PrinterName).PrintTestPage();
                        break;
                    default:
                        RalriDexLogger.Log(LogLevel.Warn, "PrintHelper.Print: Document type not printed: " + document.DocType + ", " + fileName);
                        break;
                }
            }
            catch (Exception ex)
            {
                RalriDexLogger.LogException(ex);
            }
        }
    }
}
