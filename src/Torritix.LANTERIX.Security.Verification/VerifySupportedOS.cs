/*
 * Decides whether the running OS meets a minimum build by reading the runtime's OS description,
 * taking the third dotted number as the build and comparing it with
 * ApplicationConstants.MinimumBuildNo. Every failure path, whether an empty description, no match,
 * an unconvertible build or any exception, returns false instead of throwing, so callers get a
 * plain yes or no. The class keeps no state besides a static logger, and needs no call order.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Torritix.LANTERIX.Core.Application_Constants;
using Torritix.LANTERIX.Logger.Helper;
using Torritix.LANTERIX.Logger.Interface;

namespace Torritix.LANTERIX.Security.Verification
{
    public class VerifySupportedOS
    {
        /// <summary>
        /// Shared by all instances; each call passes its own method name as the second argument.
        /// </summary>
        internal static ILog Logger = LogFactory.GetLogger(typeof(VerifySupportedOS));

        public VerifySupportedOS()
        {
        }

        public bool IsOSSupported()
        {
            // Exceptions from reading the description, matching or converting all reach the catch
            // and give false.
            try
            {
                string osDescription = RuntimeInformation.OSDescription;

                if (string.IsNullOrEmpty(osDescription))
                {
                    Logger.Warning("OSDescription is null or empty.", nameof(IsOSSupported));
                    return false;
                }

                // Starts empty so a failed match leaves it empty for the check below.
                string buildNumber = string.Empty;

                Logger.Info($"OS Description: {osDescription}", nameof(IsOSSupported));

                // Takes the third dotted number as the build. For example, "Microsoft Windows
                // 10.0.19045" gives 19045.
                Match osBuildMatch = Regex.Match(osDescription, @"\d+\.\d+\.(\d+)");
                // Only the first match counts; for example "Linux 5.15.0-91-generic" matches
                // "5.15.0" and gives build 0.
                if (osBuildMatch.Success)
                {
                    buildNumber = osBuildMatch.Groups[1].Value;
                    Logger.Info($"Build Number: {buildNumber}", nameof(IsOSSupported));
                }
                else
                {
                    Logger.Warning("Build number not found in OSDescription.", nameof(IsOSSupported));
                }

                // Reached when the pattern did not match, so an undetectable build counts as
                // unsupported.
                if (string.IsNullOrEmpty(buildNumber))
                {
                    Logger.Warning("BuildNumber is null or empty.", nameof(IsOSSupported));
                    return false;
                }

                // MinimumBuildNo is the minimum build accepted. A build larger than int.MaxValue
                // throws in Convert.ToInt32 and is caught as unsupported.
                bool isSupported = ApplicationConstants.MinimumBuildNo <= Convert.ToInt32(buildNumber);

                // The branches differ only in logging; the result is unchanged.
                if (isSupported)
                {
                    Logger.Info("Supported OS validated successfully against machine's OS.", nameof(IsOSSupported));
                }
                else
                {
                    Logger.Warning($"OS build no does not support machine's OS ({buildNumber}).", nameof(IsOSSupported));
                }

                return isSupported;
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:VRFCTN-103 Exception while validating supported operating systems against machines operating system", ex, nameof(IsOSSupported));
                return false;
            }
        }
    }
}
