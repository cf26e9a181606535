using System.Collections.Generic;

namespace RalriDex.BuisnessLogic
{
    /// <summary>
    /// Retrieves the machine's network adapters for MacAddressSelector.
    /// </summary>
    public interface IMacAddressRetriever
    {
        IEnumerable<IWin32NetworkAdapter> GetNetworkAdapters();
        IEnumerable<IWin32NetworkAdapter> GetNetworkAdapterConfiguration();
    }
}
