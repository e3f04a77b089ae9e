/*
 * Reads two debug flags from the DebugConfig registry key through RegistryManager. Each method
 * returns true only when its value is an int equal to 1. It returns false when the value is
 * missing, stored as another type such as a string, set to any other number, or cannot be read.
 */
using System;
using Torritix.LANTERIX.Core.Configuration;
using Torritix.LANTERIX.Logger.Helper;
using Torritix.LANTERIX.Logger.Interface;

namespace Torritix.LANTERIX.Core.Prerequisite_Checkers
{
    public static class RegistryCheck
    {
        internal static ILog Logger = LogFactory.GetLogger(typeof(RegistryCheck));

        public static bool CheckCabFileRegistryExistsToSkipDownload()
        {
            try
            {
                // With SkipDownload set to the int 0, or to the string "1", the check below fails
                // and the method returns false.
                object readVal = RegistryManager.ReadValue(ApplicationData.GetRegistryKey(ApplicationRegKey.DebugConfig), ApplicationRegName.SkipDownload);
                if (readVal is int value)
                {
                    //Since the flag is enabled, we need to skip the download & unzip functionalites
                    return value == 1;
                }
                return false;
            }
            catch (Exception e)
            {
                Logger.Error("ErrCode:REGCHK-102 Exception while checking cab file registry: ", e, nameof(CheckCabFileRegistryExistsToSkipDownload));
            }
            return false;
        }

        public static bool CheckManifestFileRegistryExistsToSkipExtraction()
        {
            try
            {
                // This applies the same test to the SkipExtractFile value in the same key. An
                // exception is logged under the same error code as the download flag.
                object readVal = RegistryManager.ReadValue(ApplicationData.GetRegistryKey(ApplicationRegKey.DebugConfig), ApplicationRegName.SkipExtractFile);
                if (readVal is int value)
                {
                    //Since the flag is enabled, we need to skip the download & unzip functionalites
                    return value == 1;
                }
                return false;
            }
            catch(Exception e)
            {
                Logger.Error("ErrCode:REGCHK-102 Exception while checking manifest file registry: ", e, nameof(CheckManifestFileRegistryExistsToSkipExtraction));
            }
            return false;
        }
    }
}
