using Torritix.LANTERIX.Logger.Interface;
using Torritix.LANTERIX.Logger.Helper;
using Microsoft.Win32;
using System;

namespace Torritix.LANTERIX.Core
{
    /// <summary>
    /// Manages registry operations such as creating, reading, writing, and deleting registry keys or values.
    /// </summary>
    public static class RegistryManager
    {
        /// <summary>
        /// Every method here works under HKEY_LOCAL_MACHINE, where writes need administrative
        /// rights. Error code REGCHK-102 is also logged by GetLastRunTimeFromRegistry, so search
        /// logs by method name as well.
        /// </summary>
        internal static ILog Logger = LogFactory.GetLogger(typeof(RegistryManager));

        /// <summary>
        /// Creates a new registry key at the specified path.
        /// </summary>
        /// <param name="path">The path where the registry key should be created.</param>
        public static void CreateRegistryKey(string path)
        {
            // This is the only method here that rethrows. Callers see access-denied and other
            // errors from it, while every other method logs and swallows them.
            try
            {
                // Opens the key if it exists, or creates it together with any missing parent keys.
                Registry.LocalMachine.CreateSubKey(path)?.Close();
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:REGCHK-100 Error creating registry key: ", ex, nameof(CreateRegistryKey));
                throw;
            }
        }

        /// <summary>
        /// Adds a registry key and a specific value within that key.
        /// </summary>
        /// <param name="path">The path of the registry key.</param>
        /// <param name="keyName">The name of the value to be added.</param>
        /// <param name="value">The value to be assigned to the key.</param>
        /// <param name="valueKind">The data type of the value.</param>
        public static void AddRegistryKey(string path, string keyName, object value, RegistryValueKind valueKind)
        {
            try
            {
                // A missing key makes OpenSubKey return null, so the write is skipped with nothing
                // logged. Callers must create the key first.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path, true))
                {
                    key?.SetValue(keyName, value, valueKind);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:REGCHK-101 Error adding registry key: ", ex, nameof(AddRegistryKey));
            }
        }

        /// <summary>
        /// Reads the value of a registry key.
        /// </summary>
        /// <param name="path">The path of the registry key.</param>
        /// <param name="keyName">The name of the value to read.</param>
        /// <returns>The value of the registry key, or null if it doesn't exist.</returns>
        public static object ReadValue(string path, string keyName)
        {
            try
            {
                // Returns null for a missing key, a missing value or any error. Callers cannot
                // tell these apart.
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path))
                {
                    return key?.GetValue(keyName);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:REGCHK-102 Error reading registry value: ", ex, nameof(ReadValue));
                return null;
            }
        }

        /// <summary>
        /// Writes a value to a specified registry key.
        /// </summary>
        /// <param name="path">The path of the registry key.</param>
        /// <param name="keyName">The name of the value to write.</param>
        /// <param name="value">The value to be written to the registry key.</param>
        public static void WriteValue(string path, string keyName, object value)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path, true))
                {
                    // With no kind given, SetValue infers it from the object type: for example,
                    // int becomes DWord and string becomes String.
                    key?.SetValue(keyName, value);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:REGCHK-103 Error writing registry value: ", ex, nameof(WriteValue));
            }
        }

        /// <summary>
        /// Deletes a registry key at the specified path.
        /// </summary>
        /// <param name="path">The path of the registry key to delete.</param>
        public static void DeleteKey(string path)
        {
            try
            {
                // false makes a missing key a no-op. All subkeys and values under the path are
                // removed.
                Registry.LocalMachine.DeleteSubKeyTree(path, false);
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:REGCHK-105 Error deleting registry key: ", ex, nameof(DeleteKey));
            }
        }

        /// <summary>
        /// Deletes a specific value from a registry key.
        /// </summary>
        /// <param name="path">The path of the registry key.</param>
        /// <param name="keyName">The name of the value to delete.</param>
        public static void DeleteValue(string path, string keyName)
        {
            try
            {
                using (RegistryKey key = Registry.LocalMachine.OpenSubKey(path, true))
                {
                    // false makes a missing value a no-op.
                    key?.DeleteValue(keyName, false);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:REGCHK-106 Error deleting registry value: ", ex, nameof(DeleteValue));
            }
        }
    }
}
