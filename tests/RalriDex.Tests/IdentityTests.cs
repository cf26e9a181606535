/*
 * Checks which MAC address RalriDexIdentity builds its Id from, feeding it canned adapter lists
 * through a fake retriever. The lists grow step by step, so each assert shows which adapter now
 * wins: Ethernet before Wireless, Wireless before the configuration entries, among those the
 * lowest IPConnectionMetric, and all F when there is nothing.
 */
using System.Collections.Generic;
using System.Linq;
using RalriDex.BuisnessLogic;
using Xunit;

namespace RalriDex.Tests
{
    public class IdentityTests
    {
        /// <summary>
        /// A plain settable adapter; fields that are not set keep their defaults, for example Index
        /// 0 and metric 0.
        /// </summary>
        private class Adapter : IWin32NetworkAdapter
        {
            public NetworkAdapterType AdapterType { get; set; }
            public string MacAddress { get; set; }
            public int Index { get; set; }
            public int IPConnectionMetric { get; set; }
        }

        private class Retriever : IMacAddressRetriever
        {
            /// <summary>
            /// Adapters answers GetNetworkAdapters and Configuration answers
            /// GetNetworkAdapterConfiguration; the lists are returned live, so entries added later
            /// show up in the next Id.
            /// </summary>
            public List<IWin32NetworkAdapter> Adapters = new List<IWin32NetworkAdapter>();
            public List<IWin32NetworkAdapter> Configuration = new List<IWin32NetworkAdapter>();
            public IEnumerable<IWin32NetworkAdapter> GetNetworkAdapters() => Adapters;
            public IEnumerable<IWin32NetworkAdapter> GetNetworkAdapterConfiguration() => Configuration;
        }

        /// <summary>
        /// Builds a new identity on each call. The last dash-separated group of the Id,
        /// upper-cased, is the MAC without colons: 00:00:00:00:00:C1 gives 0000000000C1.
        /// </summary>
        private static string MacOfId(Retriever retriever) =>
            new RalriDexIdentity().SetMacRetrieverFactory(retriever).Id.ToString().Split('-').Last().ToUpperInvariant();

        [Fact]
        public void IdTakesEthernetThenWirelessThenLowestMetric()
        {
            var retriever = new Retriever();
            retriever.Configuration.Add(new Adapter { MacAddress = "00:00:00:00:00:C2", IPConnectionMetric = 20 });
            retriever.Configuration.Add(new Adapter { MacAddress = "00:00:00:00:00:C1", IPConnectionMetric = 10 });
            // With only configuration entries present, metric 10 beats metric 20.
            Assert.Equal("0000000000C1", MacOfId(retriever));

            // The Wireless adapter is chosen over both the Undefined one and the configuration
            // entries.
            retriever.Adapters.Add(new Adapter { AdapterType = NetworkAdapterType.Undefined, MacAddress = "00:00:00:00:00:A0", Index = 0 });
            retriever.Adapters.Add(new Adapter { AdapterType = NetworkAdapterType.Wireless, MacAddress = "00:00:00:00:00:B1", Index = 1 });
            Assert.Equal("0000000000B1", MacOfId(retriever));

            // Of the two Ethernet adapters, the one with the lower Index, 2, wins even though it
            // was added last.
            retriever.Adapters.Add(new Adapter { AdapterType = NetworkAdapterType.Ethernet, MacAddress = "00:00:00:00:00:E3", Index = 3 });
            retriever.Adapters.Add(new Adapter { AdapterType = NetworkAdapterType.Ethernet, MacAddress = "00:00:00:00:00:E2", Index = 2 });
            Assert.Equal("0000000000E2", MacOfId(retriever));

            // A retriever with no adapters and no configuration gives FFFFFFFFFFFF.
            Assert.Equal("FFFFFFFFFFFF", MacOfId(new Retriever()));
        }
    }
}
