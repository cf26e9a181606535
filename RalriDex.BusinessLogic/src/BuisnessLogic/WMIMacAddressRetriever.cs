/*
 * Supplies MacAddressSelector with adapter data read through WMI. One query returns physical
 * network adapters ordered by Index, each wrapped as Win32NetworkAdapter. The other returns
 * IP-enabled adapter configurations wrapped as WinNetworkAdapterConfiguration. Both results are
 * lazy LINQ sequences, so the wrapper objects are built anew each time a caller enumerates them.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Linq;
using System.Net.NetworkInformation;

namespace RalriDex.BuisnessLogic
{
    /// <summary>
    /// <c>WMIMacAddressRetriever</c> - System configuration Mac Adress Retriever.
    /// </summary>
    public class WMIMacAddressRetriever : IMacAddressRetriever
    {

        ///<summary>
        /// Get list of active Win32 Network Adapters.
        ///</summary>
        public IEnumerable<IWin32NetworkAdapter> GetNetworkAdapters()
        {
            // Drops adapters whose manufacturer is Microsoft and those whose PnP device ID starts
            // with ROOT\.
            string query = @"SELECT * 
                                     FROM   Win32_NetworkAdapter 
                                     WHERE  Manufacturer != 'Microsoft' 
                                            AND NOT PNPDeviceID LIKE 'ROOT\\%'";
            var objectSearch = new ManagementObjectSearcher(query);
            PrintMgmtObject(objectSearch.Get().Cast<ManagementObject>());
            // Index arrives as an unsigned WMI value, so it is converted before sorting.
            var result = from p in objectSearch.Get().Cast<ManagementObject>().OrderBy(p => Convert.ToUInt32(p.Properties["Index"].Value))
                         select new Win32NetworkAdapter(p);

            return result;
        }

        ///<summary>
        /// Get list of active network adapters.
        ///</summary>
        public IEnumerable<IWin32NetworkAdapter> GetNetworkAdapterConfiguration()
        {
            // Only adapters with IP bound are returned. Their connection metric drives the
            // selector's last fallback.
            string query = "SELECT * FROM Win32_NetworkAdapterConfiguration where IPEnabled=true";
            var objectSearch = new ManagementObjectSearcher(query);

            // No ordering here, since the selector sorts these by metric itself.
            var result = from p in objectSearch.Get().Cast<ManagementObject>()
                         select new WinNetworkAdapterConfiguration(p);

            return result;
        }

        private string GetMacAddress()
        {
            string result = string.Empty;
            long speed = -1;
            foreach (NetworkInterface adapter in NetworkInterface.GetAllNetworkInterfaces())
            {
                string macAddress = adapter.GetPhysicalAddress().ToString();

                if ((adapter.Speed > speed) && !String.IsNullOrEmpty(macAddress) && (macAddress.Length >= 12))
                {
                    speed = adapter.Speed;
                    result = macAddress;
                }
            }

            return result;
        }

        /// <summary>
        /// print system configuration mac addresses.
        /// </summary>
        /// <param name="macs">Retrieved system configuration mac addresses.</param>
        private static void PrintMgmtObject(IEnumerable<ManagementObject> macs)
        {
            foreach (ManagementObject m in macs)
            {
                foreach (var p in m.Properties)
                {
                    if (p.Value is string[])
                    {
                        foreach (var x in p.Value as string[])
                        {
                        }
                    }
                }
            }
        }
    }
}
