/*
 * Opens the current user's registry key, built from two resource strings, to read or delete one
 * named value.
 */
namespace HHGenerator.Tests
{
    using Microsoft.Win32;

    /// <summary>
    /// Reads and removes the registration settings that tests write.
    /// </summary>
    internal static class RegistrySettings
    {
        private static readonly string Path = Strings.Resources.PepD9sAI71(25736) + "\\" + Strings.Resources.PepD9sAI71(10096);

        public static object Get(string name)
        {
            // CreateSubKey creates the key if it is absent, so a missing value gives null.
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistrySettings.Path))
            {
                return key.GetValue(name);
            }
        }

        public static void Delete(string name)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(RegistrySettings.Path))
            {
                // Passing false makes deleting a missing value do nothing.
                key.DeleteValue(name, false);
            }
        }
    }
}
