/*
 * Holds one print job as a serializable data object: its type, page bytes, target printer and
 * document names, print settings, a printed flag and a creation timestamp.
 */
using System;
using System.Collections.Generic;

namespace RalriDex.Core.Models
{
    [Serializable]
    public class Document
    {
        #region Variables
        /// <summary>
        /// A new DocumentType() is the enum's zero value, so a fresh document counts as PDF until
        /// DocType is set.
        /// </summary>
        private DocumentType doctype = new DocumentType();
        /// <summary>
        /// Each inner list holds the bytes of one page; the outer list starts empty rather than
        /// null, so pages can be added at once.
        /// </summary>
        private List<List<byte>> pages = new List<List<byte>>();
        private string printername;
        private string documentname;
        private object pdfPrinterHelper;
        private DateTime storedtimestamp = new DateTime();
        /// <summary>
        /// Stays null until assigned; no default settings object is created here.
        /// </summary>
        private PrintSettings printSettings;
        private bool isPrinted;
        #endregion

        public DocumentType DocType { get => doctype; set => doctype = value; }
        public List<List<byte>> Pages { get => pages; set => pages = value; }
        public object PDFPrinterHelper { get => pdfPrinterHelper; set => pdfPrinterHelper = value; }
        public string PrinterName { get => printername; set => printername = value; }
        public string DocumentName { get => documentname; set => documentname = value; }
        public DateTime StoredTimeStamp { get => storedtimestamp; set => storedtimestamp = value; }
        public PrintSettings PrintSettings { get => printSettings; set => printSettings = value; }
        public bool IsPrinted { get => isPrinted; set => isPrinted = value; }

        public Document()
        {
            // Uses local time rather than UTC, so stored values depend on the machine's time zone.
            storedtimestamp = DateTime.Now;
        }
    }
}
