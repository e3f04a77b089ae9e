/*
 * Downloads one remote file to a local path and reports success as a bool rather than throwing.
 * DownloadAsync first rejects schemes that ProtocolMapper does not know, then tries a BITS job
 * that it polls every second. Only if BITS returns false and the token is not canceled does it
 * repeat the download with a shared HttpClient. The HttpClient path writes to a .part file and
 * renames it afterward, so the target name appears only once the body is complete.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Torritix.LANTERIX.Core.FileTransfer;
using Torritix.LANTERIX.Core.FileTransfer.Enums;
using Torritix.LANTERIX.Core.FileTransfer.Interfaces;
using Torritix.LANTERIX.Core.Interfaces;
using Torritix.LANTERIX.Logger.Helper;
using Torritix.LANTERIX.Logger.Interface;

namespace Torritix.LANTERIX.Operations.Download;

/// <summary>
/// Downloads a file over HTTP or HTTPS: through BITS first, and with HttpClient when BITS fails.
/// </summary>
public class DownloadOperation : IDownloadOperation
{
    internal static ILog Logger = LogFactory.GetLogger(typeof(DownloadOperation));

    /// <summary>
    /// Seconds a BITS job may go without progress before it fails, so that the callers' own
    /// retries take over; longer with useLongTimeOut.
    /// </summary>
    private const uint NoProgressTimeoutSeconds = 5 * 60;
    /// <summary>
    /// Used when useLongTimeOut is set: an hour instead of five minutes.
    /// </summary>
    private const uint LongNoProgressTimeoutSeconds = 60 * 60;

    private static readonly TimeSpan StatusPollInterval = TimeSpan.FromSeconds(1);

    /// <summary>
    /// Shared by all calls so that connections are reused rather than opened for each download.
    /// </summary>
    private static readonly HttpClient HttpClient = new HttpClient();

    public async Task<bool> DownloadAsync(
        string appName,
        Uri remote,
        string local,
        CancellationToken cancellationToken,
        IDictionary<string, string> customHeaders = null,
        bool useLongTimeOut = false,
        Action<IFileTransferOperation> interruptFunction = null)
    {
        try
        {
            if (ProtocolMapper.GetProtocolType(remote) == ProtocolType.UNKNOWN)
            {
                Logger.Warning($"Unsupported download protocol: {remote.Scheme}.", nameof(DownloadAsync));
                return false;
            }

            if (await DownloadWithBITSAsync(appName, remote, local, cancellationToken, customHeaders, useLongTimeOut, interruptFunction))
            {
                return true;
            }

            // A canceled token also makes the BITS path return false; checking here keeps a
            // canceled download from starting again over HTTP.
            if (cancellationToken.IsCancellationRequested)
            {
                return false;
            }

            Logger.Info("BITS download failed, downloading with HttpClient.", nameof(DownloadAsync));
            return await DownloadWithHttpClientAsync(appName, remote, local, cancellationToken, customHeaders);
        }
        catch (Exception ex)
        {
            Logger.Error("ErrCode:DLPRCS-103 Download failed.", ex, nameof(DownloadAsync));
            return false;
        }
    }

    /// <summary>
    /// Writes the body to a partial file beside local and renames it only when it is complete.
    /// </summary>
    public async Task<bool> DownloadWithHttpClientAsync(
        string appName,
        Uri remote,
        string local,
        CancellationToken cancellationToken,
        IDictionary<string, string> customHeaders = null)
    {
        // The suffix is appended to the whole name: C:\D\cat.cab gives C:\D\cat.cab.part.
        string partialPath = local + ".part";
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(local)));
            using (var request = new HttpRequestMessage(HttpMethod.Get, remote))
            {
                foreach (var header in customHeaders ?? new Dictionary<string, string>())
                {
                    request.Headers.TryAddWithoutValidation(header.Key, header.Value);
                }

                // ResponseHeadersRead returns once the headers arrive, so the body is streamed to
                // disk instead of being buffered in memory.
                using (HttpResponseMessage response = await HttpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead, cancellationToken))
                {
                    if (!response.IsSuccessStatusCode)
                    {
                        Logger.Warning($"Download of {remote} failed: {(int)response.StatusCode} {response.ReasonPhrase}.", nameof(DownloadWithHttpClientAsync));
                        return false;
                    }

                    using (Stream body = await response.Content.ReadAsStreamAsync())
                    using (FileStream file = File.Create(partialPath))
                    {
                        await body.CopyToAsync(file, 81920, cancellationToken);
                    }
                }
            }

            // File.Move fails when the target exists, so an older file is deleted first;
            // File.Delete does nothing when the file is missing. The streams are closed by this
            // point, so the .part file can be moved.
            File.Delete(local);
            File.Move(partialPath, local);
            return true;
        }
        catch (Exception ex)
        {
            Logger.Error($"ErrCode:DLPRCS-100 Download of {remote} failed.", ex, nameof(DownloadWithHttpClientAsync));
            // Removes whatever part was written before the failure.
            File.Delete(partialPath);
            return false;
        }
    }

    /// <summary>
    /// Runs a BITS job named appName until it completes, fails, is canceled or the token is
    /// canceled, calling interruptFunction with it at each poll.
    /// </summary>
    public async Task<bool> DownloadWithBITSAsync(
        string appName,
        Uri remote,
        string local,
        CancellationToken cancellationToken,
        IDictionary<string, string> customHeaders = null,
        bool useLongTimeOut = false,
        Action<IFileTransferOperation> interruptFunction = null)
    {
        try
        {
            // Disposing the manager releases its COM objects but leaves the job with BITS. A
            // completed job has already been acknowledged by TransferStatus, and an abandoned one
            // is canceled below.
            using (IFileTransferManager manager = new FileTransferManager(appName))
            {
                IFileTransferOperation operation = await manager.CreateOperationAsync(remote, local, customHeaders);
                // BITS counts this timeout in seconds. When it passes without progress, the job
                // moves to its error state, which ends the loop as Failed.
                operation.NoProgressTimeout = useLongTimeOut ? LongNoProgressTimeoutSeconds : NoProgressTimeoutSeconds;
                operation.Start();
                while (!cancellationToken.IsCancellationRequested)
                {
                    // Reading TransferStatus is what completes the job and reports progress, so it
                    // must run on every pass.
                    TransferOperationStatus status = operation.TransferStatus;
                    if (status == TransferOperationStatus.Completed)
                    {
                        return true;
                    }

                    if (status == TransferOperationStatus.Failed || status == TransferOperationStatus.Canceled)
                    {
                        Logger.Error($"ErrCode:DLPRCS-101 BITS transfer of {remote} ended: {status}.", operation.Exception, nameof(DownloadWithBITSAsync));
                        return false;
                    }

                    // Runs only while the job is still waiting or transferring. If the callback
                    // cancels the operation, the next poll sees Canceled.
                    interruptFunction?.Invoke(operation);
                    // WhenAny completes without throwing when the delay is canceled, so
                    // cancellation ends the loop through its condition and reaches
                    // operation.Cancel instead of the catch.
                    await Task.WhenAny(Task.Delay(StatusPollInterval, cancellationToken));
                }

                // Removes the job from BITS so that a canceled download does not go on in the
                // background.
                operation.Cancel();
                return false;
            }
        }
        catch (Exception ex)
        {
            Logger.Error($"ErrCode:DLPRCS-101 BITS download of {remote} failed.", ex, nameof(DownloadWithBITSAsync));
            return false;
        }
    }
}
