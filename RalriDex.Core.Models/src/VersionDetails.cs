/*
 * Describes a version entry: a version string, a target OS, a Base64 text payload and an ID.
 */
using System;

namespace RalriDex.Core.Models
{
    [Serializable]
    public class VersionDetails
    {
        #region Variables
        /// <summary>
        /// Both strings start empty rather than null, unless a setter assigns null.
        /// </summary>
        private string base64string = "";
        private string versionstring = "";
        #endregion

        public Guid ID { get; set; }
        /// <summary>
        /// Defaults to WindowsXP, the first value of the nested enum.
        /// </summary>
        public OSVersion OSVersionSupport { get; set; }
        public enum OSVersion {WindowsXP, Windows7, Windows10, OSX,Linux }
        public string VersionString { get => versionstring; set => versionstring = value; }

        public VersionDetails()
        {
            // Each new instance gets a fresh random Guid; the public setter can replace it.
            ID = Guid.NewGuid();
        }

        public string Base64String { get => base64string; set => base64string = value; }
    }
}
