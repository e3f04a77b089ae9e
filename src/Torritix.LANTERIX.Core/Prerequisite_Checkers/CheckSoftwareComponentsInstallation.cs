/*
 * Answers registry questions about software components. An MSI product counts as installed when a
 * key for its converted upgrade code exists under the local machine hive. A per-upgrade-code
 * status is persisted too: UpdateSoftwarePersistedStatus writes it as the enum name, and
 * IsSoftwarePersisted parses it back. Every method logs and swallows its exceptions, reporting
 * false or null instead.
 */
using System;
using Torritix.LANTERIX.Logger.Helper;
using Torritix.LANTERIX.Logger.Interface;
using Microsoft.Win32;
using Torritix.LANTERIX.Core.Application_Constants;
using Torritix.LANTERIX.Core.Interfaces;
using Torritix.LANTERIX.Core.Configuration;

namespace Torritix.LANTERIX.Core.Prerequisite_Checkers
{
    public class CheckSoftwareComponentsInstallation : ISoftwareComponentChecker
    {
        internal static ILog Logger = LogFactory.GetLogger(typeof(CheckSoftwareComponentsInstallation));

        /// <summary>
        /// The two accessors let any component type be checked. The upgrade code accessor is called
        /// a second time when the warning below is logged.
        /// </summary>
        public bool IsSoftwareInstalled<T>(T component, Func<T, string> getMsiUpgradeCode, Func<T, string> getPackageName)
        {
            // A null or empty converted code ends the check with false before the registry is
            // touched.
            string upgradeCode = ConvertUpgradeCodeToProductCode.ConvertToRegistryFormatUpgradeCode(getMsiUpgradeCode(component));
            var packageName = getPackageName(component);
            if (string.IsNullOrEmpty(upgradeCode))
            {
                Logger.Warning("Software Component Package " + packageName + " MSI upgrade code " + getMsiUpgradeCode(component) + " is not valid.", nameof(IsSoftwareInstalled));
                return false;
            }

            // Construct the registry path for the UpgradeCode
            string productCodePath = $@"{ApplicationConstants.UpgradeCodeRegistryKey}\{upgradeCode}";

            try
            {
                // Only the key's existence is tested; its values are never read. A missing key, or
                // an error opening it, falls through to the NotInstalled warning and false.
                using (RegistryKey upgradeCodeKey = Registry.LocalMachine.OpenSubKey(productCodePath))
                {
                    if (upgradeCodeKey != null)
                    {
                        Logger.Info("Software Component InstallationStatus = Installed . PackageName = " + packageName, nameof(IsSoftwareInstalled));
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Error("ErrCode:REGCHK-104 Failed to access registry path.", e, nameof(IsSoftwareInstalled));
            }

            Logger.Warning("Software Component InstallationStatus = NotInstalled . PackageName = " + packageName, nameof(IsSoftwareInstalled));

            return false;
        }

        public PersistedSoftwareStatus? IsSoftwarePersisted(string upgradeCode)
        {
            try
            {
                string registryPath = ApplicationData.GetRegistryKey(ApplicationRegKey.PersistedSWStatus);
                // A missing value, an unparsable value and any exception all give null, so callers
                // cannot tell these cases apart.
                object value = RegistryManager.ReadValue(registryPath, upgradeCode);
                if (value == null)
                    return null;

                // Parsing is case-sensitive. It also succeeds for a numeric string, even one that
                // matches no member.
                if (Enum.TryParse<PersistedSoftwareStatus>(value.ToString(), out var result))
                    return result;

                Logger.Warning($"Unexpected persisted status value: {value}", nameof(IsSoftwarePersisted));
                return null;
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:REGCHK-102 Error reading persisted status for " + upgradeCode, ex, nameof(IsSoftwarePersisted));
                return null;
            }
        }

        public void UpdateSoftwarePersistedStatus(string upgradeCode, PersistedSoftwareStatus status)
        {
            try
            {
                string fullKey = ApplicationData.GetRegistryKey(ApplicationRegKey.PersistedSWStatus);

                // The status is stored as its name string, which is the form IsSoftwarePersisted
                // parses back.
                RegistryManager.CreateRegistryKey(fullKey);
                RegistryManager.AddRegistryKey(fullKey, upgradeCode, status.ToString(), RegistryValueKind.String);

                Logger.Info($"Persisted status for {upgradeCode} set to '{status}'", nameof(UpdateSoftwarePersistedStatus));
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:REGCHK-103 Failed to update persisted status for " + upgradeCode, ex, nameof(UpdateSoftwarePersistedStatus));
            }
        }
    }
}
