/*
 * Runs queued actions one at a time, in arrival order, on a single background thread that the
 * lazily created shared instance starts. Producers add work through actionsToProcess. When the
 * queue is empty, the thread polls every half second.
 */
using RalriDex.Logging;
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace RalriDex.BuisnessLogic
{
    public class MessageQueue
    {
        /// <summary>
        /// Producers enqueue here directly, as the hub does for each document it receives.
        /// </summary>
        public ConcurrentQueue<Action> actionsToProcess;
        private static MessageQueue _instance;

        public static MessageQueue Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new MessageQueue();
                }

                return _instance;
            }
        }

        private MessageQueue()
        {
            this.actionsToProcess = new ConcurrentQueue<Action>();
            // A dedicated long-running thread, since the loop never returns.
            Task.Factory.StartNew(() =>
            {
                this.ThreadStart();
            }, TaskCreationOptions.LongRunning);
        }

        private void ThreadStart()
        {
            while (true)
            {
                try
                {
                    if (!actionsToProcess.TryDequeue(out Action doThis))
                    {
                        // An action queued during this sleep waits up to half a second before it
                        // starts.
                        Thread.Sleep(500);
                    }
                    else
                    {
                        // Runs on the worker thread, so a slow action delays every action queued
                        // after it.
                        doThis();
                    }
                }
                catch (Exception ex)
                {
                    // A throwing action is logged and skipped, and the loop moves on to the next
                    // one.
                    RalriDexLogger.LogException(ex);
                }
            }
        }
    }
}
