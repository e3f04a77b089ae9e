/*
 * Downloads an installer to a path, retries failed attempts with growing delays, and verifies the
 * file once a download succeeds. DownloadWithExponentialBackoffRetryAsync runs a loop that calls
 * DownloadAsync, which wraps the shared DownloadOperation and turns exceptions into false. After a
 * successful download, ValidateInstallerFile checks the file, and TryDeleteCorruptFile removes it
 * if the check fails. The retry position and the time of the first failure are kept in instance
 * fields, so they carry over between calls on the same object. Once the interval table is used up,
 * the loop waits out the rest of a 24-hour window measured from the first failure, then starts
 * over.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Torritix.LANTERIX.Core.Interfaces;
using Torritix.LANTERIX.Logger;
using Torritix.LANTERIX.Logger.Interface;
using Torritix.LANTERIX.Logger.Helper;
using Torritix.LANTERIX.Security.Verification;
using System.Linq;

namespace Torritix.LANTERIX.Operations.Download;

/// <summary>
/// When a network error occurs during download, instead of retrying immediately,
/// the process waits for an exponentially increasing time interval before the subsequent retry.
/// This can help recover from temporary network issues without overwhelming the server.
/// description - https://en.wikipedia.org/wiki/Exponential_backoff
/// </summary>
public class DownloadRetryOperation : IDownloadRetryOperation
{
    /// <summary>
    /// Logger instance for DownloadRetryOperation.
    /// </summary>
    internal static ILog Logger = LogFactory.GetLogger(typeof(DownloadRetryOperation));

    // List of retry intervals in minutes, starting with initial gap of 5 minutes and increasing up to 1 hour
    // for the successive retries.
    private static readonly List<int> RetryIntervalsInMinutes = [5, 10, 20, 40, 60, 60, 60, 60, 60, 60, 60, 60];

    /// <summary>
    /// Time of the first failed attempt in the current cycle; MinValue means no failure has been
    /// recorded since the last reset.
    /// </summary>
    private DateTime _firstAttemptTime = DateTime.MinValue;

    /// <summary>
    /// Number of failed attempts in the current cycle; it indexes RetryIntervalsInMinutes and goes
    /// back to zero after the 24-hour wait.
    /// </summary>
    private int _retryCount;

    /// <summary>
    /// Extra request headers keyed by MSI upgrade code; keys are compared case-insensitively, so
    /// the casing of the GUID does not matter.
    /// </summary>
    private static readonly IDictionary<string, IDictionary<string, string>> SWCustomHeaders = new Dictionary<string, IDictionary<string, string>>(StringComparer.InvariantCultureIgnoreCase)
        {
            {"{0889B815-E98F-43F6-AFCA-3E4ABB07F58B}", new Dictionary<string, string>{{"PCAnalytics", "true"}}},
        };

    /// <summary>
    /// A single download implementation that all instances share.
    /// </summary>
    private static readonly IDownloadOperation DownloadOperation = new DownloadOperation();

    /// <summary>
    /// Returns true only when a download succeeds and verification passes; a failed verification
    /// deletes the file and returns false without retrying.
    /// </summary>
    public async Task<bool> DownloadWithExponentialBackoffRetryAsync(string url, string destinationPath, CancellationToken cancellationToken, string appId, SoftwareComponent component)
    {
        bool isDownloadSuccess = false;
        int maxRetries = RetryIntervalsInMinutes.Count;
        IDictionary<string, string>? customHeaders = null;

        try
        {
            Logger.Info("Starting download.", nameof(DownloadWithExponentialBackoffRetryAsync));
            // A missing inventory or upgrade code falls back to an empty key; when no key matches,
            // TryGetValue leaves customHeaders null.
            SWCustomHeaders.TryGetValue(component.Inventoryinfo?.MsiUpgradeCode ?? string.Empty, out customHeaders);

            // Cancellation is checked only at the top of each pass; a cancellation during
            // Task.Delay throws instead and reaches the catch below.
            while (!cancellationToken.IsCancellationRequested)
            {
                // With 12 intervals this fires after the twelfth failure; the waits add up to
                // 5+10+20+40+8×60 = 555 minutes, so the remaining wait is at most about 1440−555 =
                // 885 minutes.
                if (_retryCount >= maxRetries)
                {
                    TimeSpan elapsed = DateTime.UtcNow - _firstAttemptTime;
                    if (elapsed < TimeSpan.FromHours(24))
                    {
                        TimeSpan waitTime = TimeSpan.FromHours(24) - elapsed;
                        Logger.Info($"Max retries reached. Waiting {waitTime.TotalMinutes} minutes before retrying.", nameof(DownloadWithExponentialBackoffRetryAsync));
                        await Task.Delay(waitTime, cancellationToken);
                    }

                    // Clearing both fields makes the next failure start a fresh cycle at the
                    // 5-minute interval and record a new first-failure time.
                    _retryCount = 0; // Reset retry count after waiting
                    _firstAttemptTime = DateTime.MinValue;
                }

                isDownloadSuccess = await DownloadAsync(appId, new Uri(url), destinationPath, cancellationToken, customHeaders);

                if (isDownloadSuccess)
                {
                    ValidateInstallerFile validateInstallerFile = new ValidateInstallerFile();
                    if (!validateInstallerFile.IsDownloadSecure(component, destinationPath))
                    {
                        // The file name is used only in log messages.
                        string fileName = Path.GetFileName(component.Path ?? string.Empty);
                        Logger.Info("Installer file verification failed", nameof(DownloadWithExponentialBackoffRetryAsync));
                        TryDeleteCorruptFile(destinationPath, fileName);
                        return false;
                    }

                    Logger.Info("Installer file verified", nameof(DownloadWithExponentialBackoffRetryAsync));
                    break;
                }

                // Recording the time only on a cycle's first failure anchors the 24-hour window
                // there, not at the start of the method.
                if (_retryCount == 0)
                {
                    _firstAttemptTime = DateTime.UtcNow;
                }

                // The index is clamped to the last entry, so the lookup never runs past the table.
                int currentRetryInterval = RetryIntervalsInMinutes[Math.Min(_retryCount, RetryIntervalsInMinutes.Count - 1)];
                _retryCount++;

                Logger.Info("Software download failed.", nameof(DownloadWithExponentialBackoffRetryAsync));
                Logger.Info($"Retrying in {currentRetryInterval} minute(s)... (Attempt {_retryCount}/{maxRetries})", nameof(DownloadWithExponentialBackoffRetryAsync));

                await Task.Delay(TimeSpan.FromMinutes(currentRetryInterval), cancellationToken);
            }

            if (!isDownloadSuccess)
            {
                Logger.Error("ErrCode:DLPRCS-102 Download failed after all retry attempts.", nameof(DownloadWithExponentialBackoffRetryAsync));
            }

            return isDownloadSuccess;
        }
        catch (Exception)
        {
            // Any exception, including cancellation during a delay, ends up here and returns false
            // with the same error code.
            Logger.Error("ErrCode:DLPRCS-102 Download failed after all retry attempts.", nameof(DownloadWithExponentialBackoffRetryAsync));
        }

        return false;
    }

    /// <summary>
    /// A false result and an exception both log and return false, so the caller's loop treats them
    /// the same way and retries.
    /// </summary>
    private async Task<bool> DownloadAsync(string appName, Uri uri, string applicationDownloadPath, CancellationToken cancellationToken, IDictionary<string, string>? customHeaders= null)
    {
        try
        {
            bool isDownloaded = await DownloadOperation.DownloadAsync(appName, uri, applicationDownloadPath, cancellationToken, customHeaders);
            if (isDownloaded)
            {
                Logger.Info("Application downloaded successfully", nameof(DownloadAsync));
                return true;
            }

            Logger.Info("Application download failed", nameof(DownloadAsync));
        }
        catch (Exception ex)
        {
            Logger.Error("ErrCode:DLPRCS-103 Exception occurred", ex, nameof(DownloadAsync));
        }

        return false;
    }

    private void TryDeleteCorruptFile(string path, string fileName)
    {
        try
        {
            // Deletion is attempted only when the file exists; delete errors are logged and
            // swallowed, so the caller still returns false.
            if (File.Exists(path))
            {
                File.Delete(path);
                Logger.Info("Corrupt or unverified file " + fileName + " deleted.", nameof(TryDeleteCorruptFile));
            }
        }
        catch (Exception ex)
        {
            Logger.Error("ErrCode:FILE-103 Failed to delete file " + fileName + ": ", ex, nameof(TryDeleteCorruptFile));
        }
    }
}
