/*
 * Chooses one MAC address string from the adapters the injected retriever reports. An Ethernet
 * adapter comes first, then a wireless one, then the IP-enabled configuration with the lowest
 * connection metric. If none is found, it falls back to a fixed all-FF address. The retriever is
 * asked for the adapter list once and for the configuration list only when the first two searches
 * find nothing.
 */
using System.Linq;
using System.Collections.Generic;

namespace RalriDex.BuisnessLogic
{
    /// <summary>
    /// <c>MacAddressSelector</c> - Select proper mac address.
    /// </summary>
    public class MacAddressSelector
    {
        /// <summary>
        /// Returned when no candidate exists at all, so the result is never null from this branch.
        /// </summary>
        private const string InvalidMac = "FF:FF:FF:FF:FF:FF";

        private IMacAddressRetriever macRetriever;

        /// <summary>
        /// Default constructor for selecting mac address.
        /// </summary>
        /// <param name="macRetriever">Mac address retriver.</param>
        public MacAddressSelector(IMacAddressRetriever macRetriever)
        {
            this.macRetriever = macRetriever;
        }


        /// <summary>
        /// Each fallback runs only when the step before it returned no adapter.
        /// </summary>
        public string SelectMACAddress()
        {
            var networkAdapters = macRetriever.GetNetworkAdapters();
            IWin32NetworkAdapter selected = SelectFromEthernet(networkAdapters);

            if (selected == null)
            {
                selected = SelectFromWireless(networkAdapters);
            }
            if (selected == null)
            {
                selected = SelectFromNetworkConfiguration(macRetriever.GetNetworkAdapterConfiguration());
            }

            if (selected == null)
            {
                return InvalidMac;
            }
            else
            {
                return selected.MacAddress;
            }
        }

        private static IWin32NetworkAdapter SelectFromEthernet(IEnumerable<IWin32NetworkAdapter> listPerGroup)
        {
            // Lowest Index wins among matches. For example, Ethernet adapters with Index 7 and 3
            // give the one with Index 3.
            return listPerGroup.Where(i => i.AdapterType == NetworkAdapterType.Ethernet).OrderBy(i => i.Index).FirstOrDefault();
        }
        private static IWin32NetworkAdapter SelectFromWireless(IEnumerable<IWin32NetworkAdapter> listPerGroup)
        {
            return listPerGroup.Where(i => i.AdapterType == NetworkAdapterType.Wireless).OrderBy(i => i.Index).FirstOrDefault();
        }

        /// <summary>
        /// Used only for configuration entries, which carry an undefined type and so could never
        /// match the two filters above.
        /// </summary>
        private static IWin32NetworkAdapter SelectFromNetworkConfiguration(IEnumerable<IWin32NetworkAdapter> listPerGroup)
        {
            // No type filter applies. The lowest metric wins: metrics 25 and 10 give the 10 entry,
            // and an unparsed metric stored as -1 sorts ahead of both.
            return listPerGroup.OrderBy(i => i.IPConnectionMetric).FirstOrDefault();
        }
    }
}
