using Microsoft.Win32;

namespace ActOutlookAddIn
{
    /// <summary>
    /// Reads the add-in's settings from the registry.
    /// </summary>
    public class Utilities
    {
        public Utilities() { }

        /// <summary>
        /// The value under HKCU\Software\subKey, or null when the key or the value is missing.
        /// </summary>
        public static string HKCUSOFTWARE_KeyValue(string subKey, string valueName)
        {
            return KeyValue(Registry.CurrentUser, "Software\\" + subKey, valueName);
        }

        /// <summary>
        /// The value under HKLM\SOFTWARE\subKey, or null when the key or the value is missing.
        /// </summary>
        public static string HKLMSOFTWARE_KeyValue(string subKey, string valueName)
        {
            return KeyValue(Registry.LocalMachine, "SOFTWARE\\" + subKey, valueName);
        }

        private static string KeyValue(RegistryKey root, string path, string valueName)
        {
            using (var key = root.OpenSubKey(path))
            {
                return key?.GetValue(valueName)?.ToString();
            }
        }
    }

}
