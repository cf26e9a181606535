/* Stand-in for winspool.Drv, the Windows spooler DLL behind PrinterManager's DllImports.
 * Each document becomes a raw CUPS job on the named queue; the bytes go through unchanged. */
#include <cups/cups.h>
#include <stdlib.h>
#include <string.h>

typedef struct { char *pDocName; char *pOutputFile; char *pDataType; } DOC_INFO_1A;
typedef struct { char *name; int job; } PRINTER;

int OpenPrinterA(const char *name, PRINTER **handle, void *defaults)
{
    cups_dest_t *dest = name ? cupsGetNamedDest(CUPS_HTTP_DEFAULT, name, NULL) : NULL;
    if (!dest) return 0;
    cupsFreeDests(1, dest);
    *handle = calloc(1, sizeof(PRINTER));
    (*handle)->name = strdup(name);
    return 1;
}

int StartDocPrinterA(PRINTER *printer, int level, DOC_INFO_1A *info)
{
    const char *title = info && info->pDocName ? info->pDocName : "RAW";
    printer->job = cupsCreateJob(CUPS_HTTP_DEFAULT, printer->name, title, 0, NULL);
    if (printer->job <= 0) return 0;
    if (cupsStartDocument(CUPS_HTTP_DEFAULT, printer->name, printer->job, title, CUPS_FORMAT_RAW, 1) != HTTP_STATUS_CONTINUE)
        return 0;
    return printer->job;
}

int StartPagePrinter(PRINTER *printer) { return printer->job > 0; }

int WritePrinter(PRINTER *printer, const void *bytes, int count, int *written)
{
    *written = 0;
    if (cupsWriteRequestData(CUPS_HTTP_DEFAULT, bytes, (size_t)count) != HTTP_STATUS_CONTINUE) return 0;
    *written = count;
    return 1;
}

int EndPagePrinter(PRINTER *printer) { return printer->job > 0; }

int EndDocPrinter(PRINTER *printer)
{
    int ok = cupsFinishDocument(CUPS_HTTP_DEFAULT, printer->name) == IPP_STATUS_OK;
    printer->job = 0;
    return ok;
}

int ClosePrinter(PRINTER *printer)
{
    free(printer->name);
    free(printer);
    return 1;
}
