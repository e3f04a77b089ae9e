using Torritix.LANTERIX.Logger.Interface;
using Torritix.LANTERIX.Logger.Helper;
using Microsoft.Win32;

namespace Torritix.LANTERIX.Core
{
    /// <summary>
    /// Provides methods to perform operations on the Windows registry such as create, read, write, and delete.
    /// </summary>
    public class RegistryManagerLocalUserOperation
    {
        /// <summary>
        /// Creates a new registry key at the specified path.
        /// </summary>
        /// <param name="path">The path of the registry key to create.</param>
        public static void CreateRegistryKey(string path)
        {
            // Same operations as RegistryManager, but under HKEY_CURRENT_USER and without
            // try/catch, so every registry exception reaches the caller. The hive belongs to the
            // account running the process.
            Registry.CurrentUser.CreateSubKey(path)?.Close();
        }

        /// <summary>
        /// Adds a new value to the specified registry key.
        /// </summary>
        /// <param name="path">The path of the registry key.</param>
        /// <param name="keyName">The name of the value to add.</param>
        /// <param name="value">The value to set.</param>
        /// <param name="valueKind">The data type of the value.</param>
        public static void AddRegistryKey(string path, string keyName, object value, RegistryValueKind valueKind)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path, true))
            {
                // A missing key means nothing is written. No key is created here.
                if (key == null)
                {
                    return;
                }

                key.SetValue(keyName, value, valueKind);
            }
        }

        /// <summary>
        /// Reads the value of a specific key from the registry.
        /// </summary>
        /// <param name="path">The path of the registry key.</param>
        /// <param name="keyName">The name of the value to read.</param>
        /// <returns>The value from the registry, or null if not found.</returns>
        public static object ReadValue(string path, string keyName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path))
            {
                // Returns null for a missing key or value. Access errors propagate.
                return key?.GetValue(keyName);
            }
        }

        /// <summary>
        /// Writes a value to a specific registry key.
        /// </summary>
        /// <param name="path">The path of the registry key.</param>
        /// <param name="keyName">The name of the value to write.</param>
        /// <param name="value">The value to write to the key.</param>
        public static void WriteValue(string path, string keyName, object value)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path, true))
            {
                if (key == null)
                {
                    return;
                }

                key.SetValue(keyName, value);
            }
        }

        /// <summary>
        /// Deletes a registry key at the specified path.
        /// </summary>
        /// <param name="path">The path of the registry key to delete.</param>
        public static void DeleteKey(string path)
        {
            // A missing key is ignored. Other errors throw.
            Registry.CurrentUser.DeleteSubKeyTree(path, false);
        }

        /// <summary>
        /// Deletes a specific value from a registry key.
        /// </summary>
        /// <param name="path">The path of the registry key.</param>
        /// <param name="keyName">The name of the value to delete.</param>
        public static void DeleteValue(string path, string keyName)
        {
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(path, true))
            {
                if (key == null)
                {
                    return;
                }

                // A missing value is ignored.
                key.DeleteValue(keyName, false);
            }
        }
    }
}
