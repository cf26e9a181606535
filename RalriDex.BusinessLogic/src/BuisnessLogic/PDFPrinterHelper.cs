/*
 * Wraps a PdfiumViewer document for printing. LoadPDFDocument must be called first: it loads the
 * stream, renders page 0 once to decide orientation, and keeps that image cached. Later calls
 * reuse the cached image for page 0 and render other pages on demand. PrintPage draws one page per
 * print event, scaled to fit the printer page with its aspect ratio kept, and sets whether more
 * pages follow. Dispose releases both the cached image and the document.
 */
using RalriDex.Logging;
using NLog;
using PdfiumViewer;
using System;
using System.Configuration;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;

namespace RalriDex.BuisnessLogic
{
    public class PDFPrinterHelper : IDisposable
    {
        /// <summary>
        /// Read once when the type is initialised. Convert.ToInt32 turns a missing key into 0. The
        /// value serves as both horizontal and vertical render DPI.
        /// </summary>
        public static readonly int rasterResolution = Convert.ToInt32(ConfigurationManager.AppSettings["RasterResolution"], CultureInfo.InvariantCulture.NumberFormat);
        /// <summary>
        /// Multiplies the page size to get the pixel size, so a 612 by 792 page with 2.0 renders at
        /// 1224 by 1584.
        /// </summary>
        public static readonly double pageSizeMultiplier = Convert.ToDouble(ConfigurationManager.AppSettings["PageSizeMultiplier"], CultureInfo.InvariantCulture.NumberFormat);

        /// <summary>
        /// Owned by this instance and freed only in Dispose.
        /// </summary>
        Image firstPage;

        PdfDocument pdfDocument;

        public void LoadPDFDocument(MemoryStream pdfStream, out bool isLandscape)
        {
            RalriDexLogger.Log(LogLevel.Debug, "Loading document");
            this.pdfDocument = PdfDocument.Load(pdfStream);
            // Nothing is cached yet on a fresh instance, so this renders page 0 and the next line
            // stores it.
            this.firstPage = GetPage(0);
            // For example, a 1584 by 1224 image counts as landscape, while a square one does not.
            isLandscape = IsLandscape(this.firstPage);
        }

        public Image GetPage(int pageNum)
        {
            // Hands out the cached object itself, so callers must not dispose it.
            if (pageNum == 0 && this.firstPage != null) return this.firstPage;
            return this.pdfDocument.Render(pageNum, (int)(this.pdfDocument.PageSizes[pageNum].Width * pageSizeMultiplier), (int)(this.pdfDocument.PageSizes[pageNum].Height * pageSizeMultiplier), rasterResolution, rasterResolution, true);
        }

        public Image GetPage(int pageNum, int width, int height)
        {
            // For page 0, the requested width and height are ignored once the page is cached.
            if (pageNum == 0 && this.firstPage != null) return this.firstPage;
            return this.pdfDocument.Render(pageNum, (int)(width * pageSizeMultiplier), (int)(height * pageSizeMultiplier), rasterResolution, rasterResolution, true);
        }

        public void RenderPage(int pageNum, Graphics graphics, Rectangle bounds)
        {
            // Renders straight into the target graphics within bounds, without an intermediate
            // bitmap.
            this.pdfDocument.Render(pageNum, graphics, rasterResolution, rasterResolution, bounds, PdfRenderFlags.CorrectFromDpi | PdfRenderFlags.ForPrinting);
        }

        public PrintDocument CreatePrintDocument()
        {
            return this.pdfDocument.CreatePrintDocument(PdfPrintMode.AdjustDpi);
        }

        private static bool IsLandscape(Image img)
        {
            return img != null && img.Width > img.Height;
        }

        public void Dispose()
        {
            // Fields are nulled so a second Dispose call does nothing.
            if (this.firstPage != null)
            {
                this.firstPage.Dispose();
                this.firstPage = null;
            }
            if (this.pdfDocument != null)
            {
                this.pdfDocument.Dispose();
                this.pdfDocument = null;
            }
        }

        internal void PrintPage(int pageToPrint, PrintPageEventArgs ev)
        {
            // Pages are zero-based, so with 3 pages, printing index 2 ends the job.
            if (pageToPrint >= this.pdfDocument.PageCount - 1)
            {
                ev.HasMorePages = false;
            }
            else
            {
                ev.HasMorePages = true;
            }

            // Rectangle is a struct, so resizing m leaves ev.PageBounds unchanged.
            Rectangle m = ev.PageBounds;

            Image image = GetPage(pageToPrint);
            // The cached first page is not disposed here: GetPage hands it out again, and Dispose
            // releases it.
            using (image == this.firstPage ? null : image)
            {
                // Image.FromStream needs its stream open for the image's lifetime, so cpy is
                // disposed inside the stream's using block.
                using (MemoryStream ms = new MemoryStream())
                {
                    image.Save(ms, ImageFormat.Png);
                    using (Image cpy = Image.FromStream(ms))
                    {
                        //Adjust the size of the image to fit the page:
                        if ((double)cpy.Width / cpy.Height > (double)m.Width / m.Height)
                            m.Height = (int)((double)cpy.Height / cpy.Width * m.Width);
                        else
                            m.Width = (int)((double)cpy.Width / cpy.Height * m.Height);

                        // m keeps the page's top-left corner. For example, a 1224 by 1584 image
                        // (ratio 0.773) on an 827 by 1169 page (ratio 0.707) keeps width 827 and
                        // gets height 1584/1224×827 = 1070.
                        ev.Graphics.DrawImage(cpy, m);
                    }
                }
            }

        }
    }
}
