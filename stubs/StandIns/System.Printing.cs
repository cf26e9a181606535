// Stand-in for System.Printing (WPF's print-queue API), which Mono lacks. The queues are the ones
// System.Drawing.Printing knows, which Mono takes from CUPS.
using System.Collections;
using System.Collections.Generic;
using System.Drawing.Printing;
using System.Linq;

namespace System.Printing
{
    public enum EnumeratedPrintQueueTypes { Local, Connections }

    public class PrintQueue
    {
        public PrintQueue(string fullName)
        {
            FullName = fullName;
        }

        public string FullName { get; }
    }

    // Neither the collection nor the server holds a spooler handle here, so Dispose has nothing to release.
    public class PrintQueueCollection : IEnumerable<PrintQueue>, IDisposable
    {
        private readonly List<PrintQueue> queues;

        public PrintQueueCollection(IEnumerable<PrintQueue> queues)
        {
            this.queues = queues.ToList();
        }

        public IEnumerator<PrintQueue> GetEnumerator() => queues.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public void Dispose()
        {
        }
    }

    public class LocalPrintServer : IDisposable
    {
        public void Dispose()
        {
        }

        // Every CUPS queue is reachable from this host, so each type asked for gives all of them.
        public PrintQueueCollection GetPrintQueues(EnumeratedPrintQueueTypes[] types) =>
            new PrintQueueCollection(PrinterSettings.InstalledPrinters.Cast<string>().Select(name => new PrintQueue(name)));

        public PrintQueue DefaultPrintQueue
        {
            get
            {
                string name = new PrinterSettings().PrinterName;
                return string.IsNullOrEmpty(name) ? null : new PrintQueue(name);
            }
        }
    }
}
