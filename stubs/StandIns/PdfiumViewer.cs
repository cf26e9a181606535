// Stand-in for PdfiumViewer, which NuGet does not serve: PdfDocument renders pages through
// pdfium's C API (libpdfium.so from the bblanchon.PDFium.Linux package, copied beside the exe).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.IO;
using System.Runtime.InteropServices;

namespace PdfiumViewer
{
    [Flags]
    public enum PdfRenderFlags
    {
        ForPrinting = 1,
        CorrectFromDpi = 2
    }

    /// <summary>
    /// Only AdjustDpi exists in this stub; PdfiumViewer also offers CutMargin.
    /// </summary>
    public enum PdfPrintMode
    {
        AdjustDpi
    }

    public class PdfDocument : IDisposable
    {
        private const int FPDF_ANNOT = 0x01;
        private const int FPDF_PRINTING = 0x800;
        private const int FPDFBitmap_BGRA = 4;

        [DllImport("pdfium")] private static extern void FPDF_InitLibrary();
        [DllImport("pdfium")] private static extern IntPtr FPDF_LoadMemDocument(IntPtr data, int size, string password);
        [DllImport("pdfium")] private static extern void FPDF_CloseDocument(IntPtr document);
        [DllImport("pdfium")] private static extern int FPDF_GetPageCount(IntPtr document);
        [DllImport("pdfium")] private static extern int FPDF_GetPageSizeByIndex(IntPtr document, int index, out double width, out double height);
        [DllImport("pdfium")] private static extern IntPtr FPDF_LoadPage(IntPtr document, int index);
        [DllImport("pdfium")] private static extern void FPDF_ClosePage(IntPtr page);
        [DllImport("pdfium")] private static extern IntPtr FPDFBitmap_CreateEx(int width, int height, int format, IntPtr firstScan, int stride);
        [DllImport("pdfium")] private static extern void FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);
        [DllImport("pdfium")] private static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);
        [DllImport("pdfium")] private static extern void FPDFBitmap_Destroy(IntPtr bitmap);

        static PdfDocument()
        {
            FPDF_InitLibrary();
        }

        private GCHandle data;
        private IntPtr document;

        private PdfDocument(byte[] bytes)
        {
            // pdfium reads the file from this memory for as long as the document is open.
            data = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            document = FPDF_LoadMemDocument(data.AddrOfPinnedObject(), bytes.Length, null);
            if (document == IntPtr.Zero)
            {
                data.Free();
                throw new InvalidDataException("pdfium could not load the document");
            }
            var sizes = new List<SizeF>();
            for (int i = 0; i < FPDF_GetPageCount(document); i++)
            {
                FPDF_GetPageSizeByIndex(document, i, out double width, out double height);
                sizes.Add(new SizeF((float)width, (float)height));
            }
            PageSizes = sizes.AsReadOnly();
        }

        public static PdfDocument Load(Stream stream)
        {
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return new PdfDocument(copy.ToArray());
            }
        }

        public int PageCount => PageSizes.Count;

        /// <summary>Page sizes in points (1/72 inch).</summary>
        public IList<SizeF> PageSizes { get; }

        /// <summary>Renders the page onto a white bitmap of width by height pixels.</summary>
        public Image Render(int page, int width, int height, float dpiX, float dpiY, bool forPrinting)
        {
            var bitmap = new Bitmap(Math.Max(width, 1), Math.Max(height, 1), PixelFormat.Format32bppArgb);
            bitmap.SetResolution(dpiX, dpiY);
            BitmapData bits = bitmap.LockBits(new Rectangle(Point.Empty, bitmap.Size), ImageLockMode.ReadWrite, PixelFormat.Format32bppArgb);
            IntPtr pdfPage = FPDF_LoadPage(document, page);
            IntPtr target = FPDFBitmap_CreateEx(bitmap.Width, bitmap.Height, FPDFBitmap_BGRA, bits.Scan0, bits.Stride);
            try
            {
                FPDFBitmap_FillRect(target, 0, 0, bitmap.Width, bitmap.Height, 0xFFFFFFFF);
                // Annotations are always drawn in this stub, whereas PdfiumViewer draws them only
                // when the Annotations flag is passed.
                FPDF_RenderPageBitmap(target, pdfPage, 0, 0, bitmap.Width, bitmap.Height, 0, FPDF_ANNOT | (forPrinting ? FPDF_PRINTING : 0));
            }
            finally
            {
                FPDFBitmap_Destroy(target);
                FPDF_ClosePage(pdfPage);
                bitmap.UnlockBits(bits);
            }
            return bitmap;
        }

        /// <summary>
        /// Draws the page into bounds. With CorrectFromDpi the page is rendered at dpiX by dpiY for
        /// the size that bounds has on the device, instead of one pixel per unit of bounds.
        /// </summary>
        public void Render(int page, Graphics graphics, float dpiX, float dpiY, Rectangle bounds, PdfRenderFlags flags)
        {
            float unitsPerInchX = graphics.PageUnit == GraphicsUnit.Display ? 100f : graphics.DpiX;
            float unitsPerInchY = graphics.PageUnit == GraphicsUnit.Display ? 100f : graphics.DpiY;
            bool correct = flags.HasFlag(PdfRenderFlags.CorrectFromDpi);
            int width = (int)(correct ? bounds.Width * dpiX / unitsPerInchX : bounds.Width);
            int height = (int)(correct ? bounds.Height * dpiY / unitsPerInchY : bounds.Height);
            using (Image image = Render(page, width, height, dpiX, dpiY, flags.HasFlag(PdfRenderFlags.ForPrinting)))
            {
                graphics.DrawImage(image, bounds);
            }
        }

        /// <summary>
        /// A PrintDocument that prints every page, each fitted into the printed page with its
        /// proportions kept. AdjustDpi renders at the printer's resolution.
        /// </summary>
        public PrintDocument CreatePrintDocument(PdfPrintMode printMode)
        {
            var printDocument = new PrintDocument();
            int pageToPrint = 0;
            printDocument.BeginPrint += (sender, e) => pageToPrint = 0;
            // This stub ignores the page range in PrinterSettings and always prints every page,
            // whereas PdfiumViewer's print document starts and stops at FromPage and ToPage.
            printDocument.PrintPage += (sender, e) =>
            {
                Rectangle area = e.PageBounds;
                SizeF size = PageSizes[pageToPrint];
                float scale = Math.Min(area.Width / size.Width, area.Height / size.Height);
                var bounds = new Rectangle(area.X, area.Y, (int)(size.Width * scale), (int)(size.Height * scale));
                PrinterResolution resolution = e.PageSettings.PrinterResolution;
                float dpiX = resolution.X > 0 ? resolution.X : 150;
                float dpiY = resolution.Y > 0 ? resolution.Y : dpiX;
                Render(pageToPrint, e.Graphics, dpiX, dpiY, bounds, PdfRenderFlags.CorrectFromDpi | PdfRenderFlags.ForPrinting);
                pageToPrint++;
                e.HasMorePages = pageToPrint < PageCount;
            };
            return printDocument;
        }

        public void Dispose()
        {
            if (document != IntPtr.Zero)
            {
                FPDF_CloseDocument(document);
                document = IntPtr.Zero;
                data.Free();
            }
        }
    }
}
