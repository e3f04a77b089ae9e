using Torritix.LANTERIX.Logger.Interface;
using Torritix.LANTERIX.Logger.Helper;
using System;
using System.Linq;
using System.Runtime.InteropServices;

namespace Torritix.LANTERIX.Security.Verification
{
    public class VerifyOSArchitectureSupport
    {
        internal static ILog Logger = LogFactory.GetLogger(typeof(VerifyOSArchitectureSupport));

        /// <summary>
        /// Initializes a new instance of the <see cref="VerifyOSArchitectureSupport" /> class.
        /// </summary>
        public VerifyOSArchitectureSupport()
        {
        }

        /// <summary>
        /// Check if the software component's supported operating systems architecture is supported by the machines 
        /// operating system architecture.
        /// </summary>
        /// <param name="softwareComponent">Downloaded Software component.</param>
        /// <returns>
        /// <c>true</c> if the OS archicture supported by Software component else; otherwise, <c>false</c>.
        /// </returns>
        public bool IsOSArchitectureSupported(SoftwareComponent softwareComponent)
        {
            // A null component counts as unsupported and is only logged as a warning.
            if (softwareComponent == null)
            {
                Logger.Warning("Software component cannot be null. Skipping validation.", nameof(IsOSArchitectureSupported));
                return false;
            }

            Logger.Info("Validating software component's supported operating systems architecture against machines operating system architecture", nameof(IsOSArchitectureSupported));

            try
            {
                // This is the OS architecture, not the process architecture, so a 32-bit process
                // on 64-bit Windows still reports X64.
                Architecture machineArchitecture = RuntimeInformation.OSArchitecture;
                // Compared against enum names such as "x64" or "arm64", ignoring case; an empty
                // list gives false.
                var validOS = softwareComponent.SupportedOperatingSystems.OperatingSystems.Any(os =>
                              os.OsArch.ToLower() == machineArchitecture.ToString().ToLower()
                );

                if (validOS)
                {
                    Logger.Info("Software component validated successfully against machine's OS architecture.", nameof(IsOSArchitectureSupported));
                }
                else
                {
                    Logger.Warning($"Software component does not support machine's OS architecture ({machineArchitecture}).", nameof(IsOSArchitectureSupported));
                }

                return validOS;
            }
            catch (Exception e)
            {
                Logger.Error("ErrCode:VRFCTN-101 Exception while validating software component's supported operating systems architecture against machines operating system architecture", e, nameof(IsOSArchitectureSupported));
                return false;
            }
        }
    }
}
