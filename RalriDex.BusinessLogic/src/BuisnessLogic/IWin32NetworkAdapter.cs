namespace RalriDex.BuisnessLogic
{
    /// <summary>
    /// Network adapter as MacAddressSelector reads it.
    /// </summary>
    public interface IWin32NetworkAdapter
    {
        NetworkAdapterType AdapterType { get; }
        string MacAddress { get; }
        int Index { get; }
        int IPConnectionMetric { get; }
    }
}
