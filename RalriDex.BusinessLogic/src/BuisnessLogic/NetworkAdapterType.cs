namespace RalriDex.BuisnessLogic
{
    /// <summary>
    /// Network adapter type, read from the adapter's WMI AdapterType.
    /// </summary>
    public enum NetworkAdapterType { Undefined, Ethernet, Wireless, WAN }
}
