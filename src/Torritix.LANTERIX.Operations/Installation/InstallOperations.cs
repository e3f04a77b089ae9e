using System;
using System.Diagnostics;
using System.IO;
using Torritix.LANTERIX.Logger.Helper;
using Torritix.LANTERIX.Logger.Interface;

namespace Torritix.LANTERIX.Operations.Installation;

/// <summary>
/// Runs installers.
/// </summary>
public class InstallOperations
{
    internal static ILog Logger = LogFactory.GetLogger(typeof(InstallOperations));

    /// <summary>
    /// Runs the installer with the arguments, without a shell or a window, and waits for it.
    /// </summary>
    /// <returns>true when it exits with 0.</returns>
    public bool IsInstallationSuccessful(string installerPath, string arguments)
    {
        try
        {
            var startInfo = new ProcessStartInfo(installerPath, arguments)
            {
                UseShellExecute = false,
                CreateNoWindow = true,
            };
            using (var process = System.Diagnostics.Process.Start(startInfo))
            {
                process.WaitForExit();
                Logger.Info($"Installer {Path.GetFileName(installerPath)} exited with code {process.ExitCode}.", nameof(IsInstallationSuccessful));
                return process.ExitCode == 0;
            }
        }
        catch (Exception ex)
        {
            Logger.Error("ErrCode:INSTOP-100 Installer could not run.", ex, nameof(IsInstallationSuccessful));
            return false;
        }
    }
}
