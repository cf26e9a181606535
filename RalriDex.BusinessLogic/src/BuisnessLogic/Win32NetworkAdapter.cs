/*
 * Takes a one-time snapshot of a single Win32_NetworkAdapter WMI object. Each constructor step
 * reads one property and leaves its default when the object or property is null. The WMI
 * adapter-type text is mapped to NetworkAdapterType, which MacAddressSelector filters on.
 * IPConnectionMetric is never read here, so it stays 0.
 */
using System.Management;

namespace RalriDex.BuisnessLogic
{
    /// <summary>
    /// Network adapter.
    /// </summary>
    public class Win32NetworkAdapter : IWin32NetworkAdapter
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
        /// Mac Address.
        /// </summary>
        public string MacAddress { get; private set; }

        /// <summary>
        /// device id in system, unique.
        /// </summary>
        public string PNPDeviceID { get; private set; }

        /// <summary>
        /// Index associated with device.
        /// </summary>
        public int Index { get; private set; }

        /// <summary>
        /// invalid.
        /// </summary>
        public int IPConnectionMetric { get; private set; }

        /// <summary>
        /// Create network adapter object.
        /// </summary>
        /// <param name="obj">System managed network adapter object.</param>
        public Win32NetworkAdapter(ManagementObject obj)
        {
            // Every reader checks obj for null. A null object yields null strings, an Undefined
            // type and Index -1 instead of an exception.
            ReadDeviceId(obj);
            ReadAdapterType(obj);
            ReadIndex(obj);
            ReadMacAddress(obj);
            ReadPNPDeviceId(obj);
        }

        /// <summary>
        /// read Device id.
        /// </summary>
        /// <param name="obj">System managed network adapter object.</param>
        private void ReadDeviceId(ManagementObject obj)
        {
            if (obj != null && obj["DeviceID"] != null)
            {
                this.DeviceID = obj["DeviceID"].ToString();
            }
        }

        /// <summary>
        /// Read adapater type.
        /// </summary>
        /// <param name="obj">System managed network adapter object.</param>
        private void ReadAdapterType(ManagementObject obj)
        {
            // Undefined is kept for a missing type or any text not listed below.
            NetworkAdapterType result = NetworkAdapterType.Undefined;

            if (obj != null && obj["AdapterType"] != null)
            {
                // Exact, case-sensitive text match. WAN is recognised, but only Ethernet and
                // Wireless take part in selection.
                switch (obj["AdapterType"].ToString())
                {
                    case "Ethernet 802.3":
                        result = NetworkAdapterType.Ethernet;
                        break;

                    case "Wireless":
                        result = NetworkAdapterType.Wireless;
                        break;

                    case "Wide Area Network (WAN)":
                        result = NetworkAdapterType.WAN;
                        break;
                }
            }

            AdapterType = result;
        }

        /// <summary>
        /// Read adapter index.
        /// </summary>
        /// <param name="obj">System managed network adapter object.</param>
        private void ReadIndex(ManagementObject obj)
        {
            // -1 marks an index that is missing or unreadable, and it sorts ahead of real indexes.
            Index = -1;
            int index;
            // The value is parsed from its text. For example, a WMI 7 becomes 7, and a value above
            // int.MaxValue fails the parse and keeps -1.
            if (obj != null && obj["Index"] != null && int.TryParse(obj["Index"].ToString(), out index))
            {
                this.Index = index;
            }
        }

        /// <summary>
        /// read adapter macs address.
        /// </summary>
        /// <param name="obj">System managed network adapter object.</param>
        private void ReadMacAddress(ManagementObject obj)
        {
            if (obj != null && obj["MACAddress"] != null)
            {
                // Stored exactly as WMI reports it. RalriDexIdentity strips colons from this text.
                this.MacAddress = obj["MACAddress"].ToString();
            }
        }

        /// <summary>
        /// read adapter device id in system.
        /// </summary>
        /// <param name="obj">System managed network adapter object.</param>
        private void ReadPNPDeviceId(ManagementObject obj)
        {
            if (obj != null && obj["PNPDeviceID"] != null)
            {
                this.PNPDeviceID = obj["PNPDeviceID"].ToString();
            }
        }

        public override string ToString()
        {
            // Leaves out Index and IPConnectionMetric.
            return string.Format("Device Id:{0} - AdapterType: {1} - MacAddress: {2} PNPDeviceID: {3} ", this.DeviceID, this.AdapterType, this.MacAddress, this.PNPDeviceID);
        }
    }
}
