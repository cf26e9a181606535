/*
 * Printer utilities built on the Windows print stack. One asks the printer UI DLL to print a test
 * page on a named printer through the Windows Script Host shell. The other lists the names of
 * local and connected print queues, returning null if enumeration fails.
 */
using RalriDex.Logging;
using System;
using System.Collections.Generic;
using System.Printing;
using IWshRuntimeLibrary;

namespace RalriDex.BuisnessLogic
{
    public class PrinterHelper
    {
        public static void PrintTestPage(string printerName)
        {
            WshShell shell = new WshShell();
            // Double quotes are stripped so the name cannot end the quoted argument early, and
            // null becomes an empty name.
            string cmd = @"RUNDLL32 PRINTUI.DLL,PrintUIEntry /k /n """ + (printerName ?? string.Empty).Replace("\"", string.Empty) + @"""";
            // Run takes these optional arguments by reference through COM interop.
            object oWindowStyle = null;
            object oWaitOnReturn = null;
            shell.Run(cmd, ref oWindowStyle, ref oWaitOnReturn);
        }

        public static List<string> GetLocalPrinterList()
        {
            try
            {
                // Local plus Connections covers printers installed on this machine and shared
                // printers it is connected to.
                using (LocalPrintServer myPrintServer = new LocalPrintServer())
                using (PrintQueueCollection myPrintQueues = myPrintServer.GetPrintQueues(
                                                new EnumeratedPrintQueueTypes[]
{ EnumeratedPrintQueueTypes.Local,EnumeratedPrintQueueTypes.Connections }))
                {
                    List<string> printers = new List<string>();
                    foreach (PrintQueue pq in myPrintQueues)
                    {
                        // FullName includes the server part for connected printers.
                        printers.Add(pq.FullName);
                    }

                    return printers;
                }
            }
            catch (Exception ex)
            {
                RalriDexLogger.LogException(ex);
                // Callers get null rather than an empty list, and JSON serialization turns that
                // into null.
                return null;
            }
        }
    }
}
