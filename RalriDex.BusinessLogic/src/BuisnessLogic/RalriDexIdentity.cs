/*
 * Derives a stable GUID for this machine from a fixed prefix plus the selected MAC address, which
 * supplies the last twelve hex digits. Id is computed on first read and cached per instance. A
 * retriever set through SetMacRetrieverFactory therefore changes the result only if it is set
 * before that first read. The shared Instance is created lazily and uses the WMI retriever by
 * default.
 */
using System;

namespace RalriDex.BuisnessLogic
{
    /// <summary>
    /// Printing tool machine's identity.
    /// </summary>
    public class RalriDexIdentity
    {
        /// <summary>
        /// With parts of 8, 4, 4, 2+2 and 12 characters, this yields the standard 8-4-4-4-12 GUID
        /// text.
        /// </summary>
        public const string UuidFormat = @"{0}-{1}-{2}-{3}{4}-{5}";

        /// <summary>
        /// Creates default instance of <see cref="RalriDexIdentity"/>.
        /// </summary>
        public RalriDexIdentity()
        {
        }

        /// <summary>
        /// Machine's network mac address retriever.
        /// </summary>
        private IMacAddressRetriever MacRetriverFactory = new WMIMacAddressRetriever();

        /// <summary>
        /// Set custom mac address retriever.
        /// </summary>
        /// <param name="retriever">Mac address retriever.</param>
        public RalriDexIdentity SetMacRetrieverFactory(IMacAddressRetriever retriever)
        {
            this.MacRetriverFactory = retriever;
            // Returns the same object so the call can be chained, as in
            // Instance.SetMacRetrieverFactory(r).Id.
            return this;
        }

        private static RalriDexIdentity instance;

        public static RalriDexIdentity Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new RalriDexIdentity();
                }
                return instance;
            }
        }

        private Guid? id = null;

        /// <summary>
        /// Get assigned identity for current machine.
        /// </summary>
        public Guid Id
        {
            get
            {
                if (!id.HasValue)
                {
                    // Computed once. Later reads return the cached value even if the adapters
                    // change.
                    id = GenerateIdentity(MacRetriverFactory);
                }
                return id.Value;
            }
        }

        /// <summary>
        /// <c>GenerateIdentity</c> - Generates machine identity using machine mac address.
        /// </summary>
        /// <param name="retriever">Machine network(System configuration) mac address retriever.</param>
        /// <returns>Unique machine identifier.</returns>
        private Guid GenerateIdentity(IMacAddressRetriever retriever)
        {
            string parta = "de305d54";
            string partb = "75b4";
            string partc = "431b";
            string partd = "ad";
            string parte = "b2";
            // For example, "00:1A:2B:3C:4D:5E" becomes "001A2B3C4D5E", giving
            // de305d54-75b4-431b-adb2-001A2B3C4D5E. The all-FF fallback gives ...-FFFFFFFFFFFF.
            string macAddr = new MacAddressSelector(retriever).SelectMACAddress().Replace(":", "");
            return new Guid(string.Format(UuidFormat, parta, partb, partc, partd, parte, macAddr));
        }
    }
}
