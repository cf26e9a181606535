namespace RalriDex.BusinessLogic
{
    /// <summary>
    /// The update API's answer to a version check.
    /// </summary>
    public class MPTCheckResponseData
    {
        public bool NeedUpdate { get; set; }
        public string Message { get; set; }
    }
}
