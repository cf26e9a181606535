using Microsoft.Win32;

namespace RalriDex.BusinessLogic
{
    public static class RegistryHelper
    {
        public enum Type { ONE_TYPE }

        /// <summary>
        /// Registers the protocol's links for the current user, to be opened by exePath with the
        /// link as its argument.
        /// </summary>
        public static void RegisterURI(string protocol, string description, string exePath, Type type)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\" + protocol))
            {
                key.SetValue("", "URL:" + description);
                key.SetValue("URL Protocol", "");
                using (RegistryKey command = key.CreateSubKey(@"shell\open\command"))
                {
                    command.SetValue("", "\"" + exePath + "\" \"%1\"");
                }
            }
        }
    }
}
