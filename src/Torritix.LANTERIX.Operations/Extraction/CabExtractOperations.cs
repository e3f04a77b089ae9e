/*
 * Unpacks a cab file next to itself by running expand.exe and waiting for it to exit. It returns
 * false instead of throwing when the file cannot be opened, the tool cannot start or the tool
 * exits with a nonzero code.
 */
using System;
using System.Diagnostics;
using System.IO;
using Torritix.LANTERIX.Core.Interfaces;
using Torritix.LANTERIX.Logger.Helper;
using Torritix.LANTERIX.Logger.Interface;

namespace Torritix.LANTERIX.Operations.Extraction;

/// <summary>
/// Extracts cab files with Windows' expand.exe.
/// </summary>
public class CabExtractOperations : ICabExtractor
{
    internal static ILog Logger = LogFactory.GetLogger(typeof(CabExtractOperations));

    /// <summary>
    /// Extracts every file of the cab into the cab's folder, overwriting files already there.
    /// </summary>
    public bool ExtractCabFile(string cabFilePath)
    {
        string folder;
        try
        {
            // Opening the file and closing it at once checks that it exists and can be read before
            // any process is started.
            using (File.OpenRead(cabFilePath))
            {
            }

            folder = Path.GetDirectoryName(Path.GetFullPath(cabFilePath));
        }
        catch (Exception ex)
        {
            Logger.Error("ErrCode:CABEX-103 Cab file is missing or unreadable.", ex, nameof(ExtractCabFile));
            return false;
        }

        // -F:* selects every file in the cab; the paths are quoted so that folders with spaces
        // stay one argument each.
        var startInfo = new ProcessStartInfo("expand.exe", $"\"{cabFilePath}\" -F:* \"{folder}\"")
        {
            UseShellExecute = false,
            CreateNoWindow = true,
        };
        try
        {
            using (var process = System.Diagnostics.Process.Start(startInfo))
            {
                // Blocks until expand.exe exits; its exit code is the only success signal read.
                process.WaitForExit();
                if (process.ExitCode != 0)
                {
                    Logger.Error($"ErrCode:CABEX-102 Cab extraction failed with exit code {process.ExitCode}.", nameof(ExtractCabFile));
                    return false;
                }
            }
        }
        catch (Exception ex)
        {
            Logger.Error("ErrCode:CABEX-101 Cab extraction could not start.", ex, nameof(ExtractCabFile));
            return false;
        }

        Logger.Info($"Extracted {Path.GetFileName(cabFilePath)}.", nameof(ExtractCabFile));
        return true;
    }
}
