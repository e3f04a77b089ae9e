/*
 * Checks whether the subagent is installed by looking for its installer upgrade code under the
 * local machine's upgrade-code registry key, then logs the outcome. IsSubAgentInstalled converts
 * the code into registry form and returns true when that key exists; an invalid code, a missing
 * key or a registry error returns false. LogsSubagentInstallationDetails calls it and writes a
 * second log line for whichever result it gets.
 */
using Torritix.LANTERIX.Core.Application_Constants;
using Torritix.LANTERIX.Logger.Helper;
using Torritix.LANTERIX.Logger.Interface;
using Microsoft.Win32;
using System;

namespace Torritix.LANTERIX.Core.Prerequisite_Checkers
{
    public class CheckSubagentInstallationStatus
    {
        internal static ILog Logger = LogFactory.GetLogger(typeof(CheckSubagentInstallationStatus));

        /// <summary>
        /// Same registry test as IsSoftwareInstalled, keyed on the component's inventory upgrade
        /// code.
        /// </summary>
        public bool IsSubAgentInstalled(SoftwareComponent softwareComponent)
        {
            // Throws before the try if the component or its inventory info is null.
            string upgradeCode = ConvertUpgradeCodeToProductCode.ConvertToRegistryFormatUpgradeCode(softwareComponent.Inventoryinfo.MsiUpgradeCode);
            // An empty converted code means the raw code could not be put into registry form, so
            // no registry lookup is attempted.
            if (string.IsNullOrEmpty(upgradeCode))
            {
                Logger.Warning("SubAgent MSI upgrade code is not valid. - " + softwareComponent.Inventoryinfo.MsiUpgradeCode, nameof(IsSubAgentInstalled));
                return false;
            }

            string productCodePath = $@"{ApplicationConstants.UpgradeCodeRegistryKey}\{upgradeCode}";

            try
            {
                // The key is only tested for existence and disposed at once; no value under it is
                // read.
                using (RegistryKey upgradeCodeKey = Registry.LocalMachine.OpenSubKey(productCodePath))
                {
                    if (upgradeCodeKey != null)
                    {
                        Logger.Info("SubAgent is installed. Package ID - " + softwareComponent.PackageID + " ", nameof(IsSubAgentInstalled));
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                // After logging, control falls through to the not-installed warning, so a registry
                // error also returns false.
                Logger.Error("ErrCode:REGCHK-102 Failed to access or read registry. Package ID - " + softwareComponent.PackageID, ex, nameof(IsSubAgentInstalled));
            }

            Logger.Warning("SubAgent is not installed.", nameof(IsSubAgentInstalled));
            return false;
        }

        /// <summary>
        /// Logging only; the result is not returned and any exception is swallowed.
        /// </summary>
        public void LogsSubagentInstallationDetails(SoftwareComponent softwareComponent)
        {
            try
            {
                // A null component or null inventory info throws inside IsSubAgentInstalled before
                // its own try, so that exception is caught here instead.
                if (!IsSubAgentInstalled(softwareComponent))
                {
                    Logger.Warning("Torritix Connected Service Delivery SubAgent is not installed.", nameof(LogsSubagentInstallationDetails));
                }
                else
                {
                    Logger.Info("Torritix Connected Service Delivery SubAgent is installed.", nameof(LogsSubagentInstallationDetails));
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:LOG-100 Error during subagent installation status logging.", ex, nameof(LogsSubagentInstallationDetails));
            }
        }

        private enum InstallationStatus
        {
            Success = 0,
            Failed = 1
        }
    }
}
