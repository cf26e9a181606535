// Stand-in for System.Management (WMI), which Mono lacks. It answers the two WMI queries that the
// program makes, Win32_NetworkAdapter and Win32_NetworkAdapterConfiguration, from this machine's
// network interfaces (System.Net.NetworkInformation and /sys/class/net).
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;

namespace System.Management
{
    public class PropertyData
    {
        public PropertyData(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public class PropertyDataCollection : IEnumerable<PropertyData>
    {
        private readonly Dictionary<string, PropertyData> properties = new Dictionary<string, PropertyData>(StringComparer.OrdinalIgnoreCase);

        public PropertyData this[string name] => properties.TryGetValue(name, out PropertyData data) ? data : null;

        internal void Add(string name, object value) => properties[name] = new PropertyData(value);

        public IEnumerator<PropertyData> GetEnumerator() => properties.Values.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class ManagementObject
    {
        public PropertyDataCollection Properties { get; } = new PropertyDataCollection();

        /// <summary>
        /// A property that was never added gives null in this stub, whereas System.Management
        /// throws a ManagementException.
        /// </summary>
        public object this[string propertyName] => Properties[propertyName]?.Value;
    }

    public class ManagementObjectCollection : IEnumerable
    {
        private readonly List<ManagementObject> objects;

        internal ManagementObjectCollection(IEnumerable<ManagementObject> objects)
        {
            this.objects = objects.ToList();
        }

        public IEnumerator GetEnumerator() => objects.GetEnumerator();
    }

    public class ManagementObjectSearcher
    {
        private const string SysNet = "/sys/class/net/";
        private readonly string query;

        public ManagementObjectSearcher(string queryString)
        {
            query = queryString;
        }

        public ManagementObjectCollection Get()
        {
            // The loopback interface and those without a MAC address are no network adapters.
            var interfaces = NetworkInterface.GetAllNetworkInterfaces()
                .Where(i => i.NetworkInterfaceType != NetworkInterfaceType.Loopback && i.GetPhysicalAddress().GetAddressBytes().Length > 0);
            // The query is matched by class name alone, and its WHERE clause is never evaluated,
            // unlike real WMI. The configuration class is tested first because its name contains
            // Win32_NetworkAdapter.
            if (query.IndexOf("Win32_NetworkAdapterConfiguration", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // where IPEnabled=true: up and holding an address.
                return new ManagementObjectCollection(interfaces
                    .Where(i => i.OperationalStatus == OperationalStatus.Up && i.GetIPProperties().UnicastAddresses.Count > 0)
                    .Select(i => Adapter(i, "IPConnectionMetric", RouteMetric(i.Name))));
            }
            if (query.IndexOf("Win32_NetworkAdapter", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Manufacturer != 'Microsoft' AND NOT PNPDeviceID LIKE 'ROOT\%': virtual devices, which
                // have no device behind them in /sys, are left out.
                return new ManagementObjectCollection(interfaces
                    .Where(i => Directory.Exists(SysNet + i.Name + "/device"))
                    .Select(i =>
                    {
                        ManagementObject adapter = Adapter(i, "AdapterType", AdapterType(i.NetworkInterfaceType));
                        adapter.Properties.Add("DeviceID", adapter["Index"].ToString());
                        adapter.Properties.Add("PNPDeviceID", ReadSys(i.Name, "device/modalias").ToUpperInvariant());
                        adapter.Properties.Add("Manufacturer", ReadSys(i.Name, "device/vendor"));
                        return adapter;
                    }));
            }
            throw new NotSupportedException("Query not answered by this stand-in: " + query);
        }

        private static ManagementObject Adapter(NetworkInterface networkInterface, string name, object value)
        {
            var adapter = new ManagementObject();
            adapter.Properties.Add("Index", uint.Parse(ReadSys(networkInterface.Name, "ifindex")));
            adapter.Properties.Add("MACAddress", string.Join(":", networkInterface.GetPhysicalAddress().GetAddressBytes().Select(b => b.ToString("X2"))));
            adapter.Properties.Add(name, value);
            return adapter;
        }

        private static string AdapterType(NetworkInterfaceType type)
        {
            switch (type)
            {
                case NetworkInterfaceType.Ethernet: return "Ethernet 802.3";
                case NetworkInterfaceType.Wireless80211: return "Wireless";
                default: return null;
            }
        }

        private static string ReadSys(string interfaceName, string file)
        {
            string path = SysNet + interfaceName + "/" + file;
            return File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
        }

        /// <summary>
        /// The lowest metric among the interface's routes in /proc/net/route; 0 when it has none.
        /// </summary>
        private static uint RouteMetric(string interfaceName)
        {
            var metrics = File.ReadLines("/proc/net/route").Skip(1)
                .Select(line => line.Split(new[] { '\t', ' ' }, StringSplitOptions.RemoveEmptyEntries))
                .Where(columns => columns.Length > 6 && columns[0] == interfaceName)
                .Select(columns => uint.Parse(columns[6]));
            return metrics.DefaultIfEmpty(0u).Min();
        }
    }
}
