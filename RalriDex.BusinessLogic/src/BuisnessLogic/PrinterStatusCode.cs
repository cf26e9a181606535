/*
 * Result codes of a test print; Success is the only one.
 */
namespace RalriDex.BuisnessLogic
{
    public enum PrinterStatusCode { Success }
}
