/*
 * Wraps a single printer name, exposed through the Name property.
 */
namespace RalriDex.Core.Models
{
    public class PrinterInfo
    {
        private string printerName;

        public string Name { get => printerName; set => printerName = value; }
    }
}
