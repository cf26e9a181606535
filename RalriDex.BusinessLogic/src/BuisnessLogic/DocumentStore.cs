/*
 * Keeps one shared list of documents and runs a background loop that removes each one once it is
 * marked printed or has been stored longer than a configured number of minutes. The single
 * instance is built on the first read of Instance. Its constructor reads the expiry setting and
 * starts the loop on a long-running task. While the list is empty, the loop blocks on WaitFlag and
 * resumes only after that event is set. Otherwise it rescans a copy of the list every half second.
 */
using RalriDex.Core.Models;
using RalriDex.Logging;
using NLog;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RalriDex.BuisnessLogic
{
    public class DocumentStore
    {
        /// <summary>
        /// Shared between the cleanup loop and outside code. The loop removes entries from it
        /// directly but iterates over a copy.
        /// </summary>
        public List<Document> Documents;
        private static DocumentStore _instance;

        public static DocumentStore Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new DocumentStore();
                }

                return _instance;
            }
        }

        /// <summary>
        /// Created signaled, so the first wait on an empty list passes at once. After that, each
        /// Set lets exactly one wait through and the event resets itself.
        /// </summary>
        public AutoResetEvent WaitFlag = new AutoResetEvent(true);

        /// <summary>
        /// Stays 20 unless the config holds a positive integer.
        /// </summary>
        private int DocumentExpirationInMinutes = 20;

        private DocumentStore()
        {
            try
            {
                Documents = new List<Document>();
                // For example, "30" gives 30 minutes, while "0", "-5", "abc" or a missing key keep
                // 20.
                if (int.TryParse(ConfigurationManager.AppSettings["DocumentExpirationInMinutes"], out int expirationInMinutes) && expirationInMinutes > 0)
                {
                    DocumentExpirationInMinutes = expirationInMinutes;
                }
                // LongRunning gives the never-ending loop its own thread instead of tying up a
                // pool thread.
                Task.Factory.StartNew(() =>
                {
                    ThreadStart();
                }, TaskCreationOptions.LongRunning);
            }
            catch (Exception ex)
            {
                // The failure is only logged, so Instance still returns an object, possibly
                // without a running loop.
                RalriDexLogger.LogException(ex);
            }
        }

        private void ThreadStart()
        {
            while (true)
            {
                try
                {
                    if (!this.Documents.Any())
                    {
                        this.WaitFlag.WaitOne();
                    }
                    else
                    {
                        // Enumerates a snapshot so that Remove inside the loop does not invalidate
                        // the enumerator.
                        foreach (Document document in new List<Document>(this.Documents))
                        {
                            // For example, a document stored at 10:00 with a 20-minute expiry is
                            // dropped on the first pass at or after 10:20. A printed one is
                            // dropped on the next pass whatever its age.
                            if (document.IsPrinted || DateTime.Now.Subtract(document.StoredTimeStamp) >= TimeSpan.FromMinutes(DocumentExpirationInMinutes))
                            {
                                this.Documents.Remove(document);
                                RalriDexLogger.Log(LogLevel.Info, "DocumentStore.CleanupPrintedDocuments: Removed Document from the queue: " + document.DocumentName + ", " + string.Format("IsPrinted: {0}, ", document.IsPrinted) + string.Format("Stored at: {0}, ", document.StoredTimeStamp) + string.Format("DocumentExpirationInMinutes: {0}", DocumentExpirationInMinutes));
                            }
                        }
                    }
                    // Runs after both branches, so passes are at least half a second apart even
                    // right after a wake-up.
                    Thread.Sleep(500);
                }
                catch (Exception ex)
                {
                    // Catching inside the loop keeps the cleanup thread alive after any single
                    // failed pass.
                    RalriDexLogger.LogException(ex);
                }
            }
        }
    }
}
