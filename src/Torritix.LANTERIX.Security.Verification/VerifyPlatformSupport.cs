/*
 * Checks whether this machine's SKU, read through WMI, appears among the system IDs a software
 * component lists as supported. VerifySystem flattens every brand's models into one list of
 * SystemID values, then reads the SKU and looks for an exact, case-sensitive string match.
 * IsSystemSupported only adds a log line to that result. VerifySystem catches every exception and
 * returns false, so callers never see a WMI or manifest failure.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Management;
using Torritix.LANTERIX.Logger.Helper;
using Torritix.LANTERIX.Logger.Interface;

namespace Torritix.LANTERIX.Security.Verification
{
    public class VerifyPlatformSupport
    {
        internal static ILog Logger = LogFactory.GetLogger(typeof(VerifyPlatformSupport));

        public VerifyPlatformSupport()
        {
        }

        /// <summary>
        /// whethr the system supported or not
        /// </summary>
        public bool IsSystemSupported(SoftwareComponent softwareComponent)
        {
            bool isVerify = VerifySystem(softwareComponent);
            if (isVerify)
            {
                Logger.Info("System Verified", nameof(IsSystemSupported));
                return true;
            }

            Logger.Info("System not verified", nameof(IsSystemSupported));
            return false;
        }

        public bool VerifySystem(SoftwareComponent softwareComponent)
        {
            try
            {
                // A null SupportedSystems, Brands or Models collection throws here and lands in
                // the catch below, giving false.
                var allSystemIds = softwareComponent.SupportedSystems.Brands
                                                    .SelectMany(b => b.Models)
                                                    .Select(m => m.SystemID)
                                                    .ToList();

                // An empty manifest returns before any WMI query is made.
                if (!allSystemIds.Any())
                {
                    Logger.Info("No system IDs found in the manifest.", nameof(VerifySystem));
                    return false;
                }

                // GetSystemSKU is virtual, so an override can supply the SKU in place of the WMI
                // read.
                var systemSKU = GetSystemSKU();
                if (string.IsNullOrEmpty(systemSKU))
                {
                    Logger.Info("System SKU could not be determined.", nameof(VerifySystem));
                    return false;
                }
                Logger.Info("System SKU: " + systemSKU, nameof(VerifySystem));
                // With IDs "0A1B" and "0C2D", a SKU of "0c2d" gives false, since Contains compares
                // strings exactly.
                return allSystemIds.Contains(systemSKU);
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:VRFCTN-102 An error occurred during system verification: ",  ex, nameof(VerifySystem));
                return false;
            }
        }

        /// <summary>
        /// Retrieves the SystemSKU using WMI.
        /// </summary>
        /// <returns>SystemSKU as string</returns>
        [ExcludeFromCodeCoverage]
        internal virtual string GetSystemSKU()
        {
            string systemSKU = null;

            try
            {
                // The path names the root\wmi namespace on the local machine.
                ManagementScope managementScope = new ManagementScope("\\\\.\\root\\wmi");
                managementScope.Connect();
                ObjectQuery query = new ObjectQuery("SELECT SystemSKU FROM MS_SystemInformation");

                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(managementScope, query))
                {
                    // Only the first returned instance is read; no row leaves the SKU null.
                    ManagementObject result = searcher.Get().Cast<ManagementObject>().FirstOrDefault();

                    if (result != null)
                    {
                        // A null SystemSKU property throws here and is caught below, so the method
                        // returns null.
                        systemSKU = result["SystemSKU"].ToString();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:VRFCTN-102 WMI Query Failed: ", ex, nameof(GetSystemSKU));
            }

            // Null here makes VerifySystem report that the SKU could not be determined.
            return systemSKU;
        }
    }
}
