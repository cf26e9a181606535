/*
 * Wraps one Win32_NetworkAdapterConfiguration WMI object for the selector's final fallback. Only
 * Index, MAC address and IP connection metric come from the object. The device ID, adapter type
 * and PnP ID are fixed placeholders. Because the type is always Undefined, these entries never
 * pass the Ethernet or Wireless filters and are chosen only by lowest metric. Unlike
 * Win32NetworkAdapter, the readers do not null-check: a null property makes ToString throw out of
 * the constructor. That exception surfaces while the selector enumerates the query.
 */
using System.Management;

namespace RalriDex.BuisnessLogic
{
    /// <summary>
    /// System network configuration.
    /// </summary>
    public class WinNetworkAdapterConfiguration : IWin32NetworkAdapter
    {
        /// <summary>
        /// Network adapter type.
        /// </summary>
        public NetworkAdapterType AdapterType { get; private set; }

        /// <summary>
        /// device id, it is for the system GUI.
        /// </summary>
        public string DeviceID { get; private set; }

        /// <summary>
        /// Index associated with device.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// Mac Address.
        /// </summary>
        public string MacAddress { get; private set; }

        /// <summary>
        /// device id in system, unique.
        /// </summary>
        public string PNPDeviceID { get; private set; }

        /// <summary>
        /// IP connection metric. Lower metric is the prefered network.
        /// </summary>
        public int IPConnectionMetric { get; private set; }

        /// <summary>
        /// create system network info object. 
        /// </summary>
        /// <param name="obj">System managed network adapter object.</param>
        public WinNetworkAdapterConfiguration(ManagementObject obj)
        {
            ReadDeviceId(obj);
            ReadAdapterType(obj);
            ReadIndex(obj);
            ReadMacAddress(obj);
            ReadIPConnectionMetric(obj);
            ReadPNPDeviceId(obj);
        }

        /// <summary>
        /// read Device Id. This is a null implementation here. This class is started from a different place in the call. It is not in the device manager.
        /// </summary>
        /// <param name="obj">System managed network adapter object.</param>
        private void ReadDeviceId(ManagementObject obj)
        {
            // Always empty, whatever the WMI object holds.
            this.DeviceID = "";
        }

        /// <summary>
        /// Read adapter type. This is a null implementation here. This class is started from a different place in the call. It is not in the device manager.
        /// </summary>
        /// <param name="obj">System managed network adapter object.</param>
        private void ReadAdapterType(ManagementObject obj)
        {
            // Keeps these entries out of the type-based selection steps.
            this.AdapterType = NetworkAdapterType.Undefined;
        }

        /// <summary>
        /// read adapter index.
        /// </summary>
        /// <param name="obj">System managed network adapter object.</param>
        private void ReadIndex(ManagementObject obj)
        {
            this.Index = -1;
            // For example, an Index of 12 gives 12, and text that will not parse keeps -1.
            if (int.TryParse(obj["Index"].ToString(), out int result))
            {
                this.Index = result;
            }
        }

        /// <summary>
        /// read IP connection metric.
        /// </summary>
        /// <param name="obj">System managed network adapter object.</param>
        private void ReadIPConnectionMetric(ManagementObject obj)
        {
            // -1 marks an unparsed metric. It sorts ahead of every real metric in the
            // lowest-metric fallback.
            this.IPConnectionMetric = -1;

            // For example, a metric of 25 is stored as 25.
            if (int.TryParse(obj["IPConnectionMetric"].ToString(), out int result))
            {
                this.IPConnectionMetric = result;
            }
        }

        /// <summary>
        /// read adapter macs address.
        /// </summary>
        /// <param name="obj">System managed network adapter object.</param>
        private void ReadMacAddress(ManagementObject obj)
        {
            // Taken as reported, which becomes the machine's address if this entry is selected.
            this.MacAddress = obj["MACAddress"].ToString();
        }

        /// <summary>
        /// read adapter device id in system. Again null for this, different place in the call stack.
        /// </summary>
        /// <param name="obj">System managed network adapter object.</param>
        private void ReadPNPDeviceId(ManagementObject obj)
        {
            // A fixed text placeholder, never read from WMI.
            this.PNPDeviceID = "-1";
        }
    }
}
