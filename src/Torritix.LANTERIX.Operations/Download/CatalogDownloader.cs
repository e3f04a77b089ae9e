/*
 * Fetches the catalog cab to a fixed path under the shared Downloads folder. The address comes
 * from the registry or from the build's CDN. The file is kept only if VerificationProvider accepts
 * its signature. The method returns false for a failed download, a rejected signature or a
 * cancellation, and CatalogProcessOperation calls it before extraction.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Torritix.LANTERIX.Core;
using Torritix.LANTERIX.Core.Application_Constants;
using Torritix.LANTERIX.Core.Configuration;
using Torritix.LANTERIX.Core.Interfaces;
using Torritix.LANTERIX.Logger.Helper;
using Torritix.LANTERIX.Logger.Interface;
using Torritix.LANTERIX.Security.Verification;

namespace Torritix.LANTERIX.Operations.Download;

/// <summary>
/// Downloads the catalog cab into the shared downloads folder and keeps it only when it is signed
/// by Torritix.
/// </summary>
public class CatalogDownloader : ICatalogDownloader
{
    internal static ILog Logger = LogFactory.GetLogger(typeof(CatalogDownloader));

    /// <summary>
    /// One static DownloadOperation serves every instance.
    /// </summary>
    private static readonly IDownloadOperation DownloadOperation = new DownloadOperation();

    /// <summary>
    /// Computed once per instance from ApplicationData.Name, so ApplicationData.Initialize must
    /// have run before a CatalogDownloader is created.
    /// </summary>
    public string CabFilePath { get; } = Path.Combine(ApplicationData.GetLocalPath(ApplicationFolder.Downloads), ApplicationConstants.DCSDCatalogCabFileName);

    /// <summary>
    /// The cab's address: the DebugConfig CatalogURL value when set, else the cab's name on the
    /// CDN of the build's environment.
    /// </summary>
    private static string CatalogAddress
    {
        get
        {
            // A registry value that is not a string gives null through as, so it falls back to the
            // CDN the same way a missing or blank value does.
            string catalogUrl = RegistryManager.ReadValue(ApplicationData.GetRegistryKey(ApplicationRegKey.DebugConfig), ApplicationRegName.CatalogURL) as string;
            if (!string.IsNullOrWhiteSpace(catalogUrl))
            {
                return catalogUrl;
            }

            string endpoint = ApplicationConstants.Environment == "Development" ? ApplicationConstants.CDNEndpointDebug : ApplicationConstants.CDNEndpoint;
            return endpoint + ApplicationConstants.DCSDCatalogCabFileName;
        }
    }

    public async Task<bool> DownloadAndVerifyCatalogAsync(CancellationToken token)
    {
        try
        {
            // An address that is not a valid absolute URI throws UriFormatException here, and the
            // catch below does not take it; HandleCatalogDownloadOperation catches it and logs
            // CATEXT-103.
            var address = new Uri(CatalogAddress);
            Logger.Info($"Downloading catalog from {address}.", nameof(DownloadAndVerifyCatalogAsync));
            bool downloaded = await DownloadOperation.DownloadAsync(ApplicationData.Name, address, CabFilePath, token);
            // DownloadAsync reports cancellation as a plain false; this turns it into the canceled
            // branch so that it is logged as a cancellation.
            token.ThrowIfCancellationRequested();
            if (!downloaded)
            {
                Logger.Warning("Catalog download failed.", nameof(DownloadAndVerifyCatalogAsync));
                return false;
            }

            if (!VerificationProvider.IsTorritixSigned(CabFilePath))
            {
                Logger.Warning("Catalog signature verification failed, deleting it.", nameof(DownloadAndVerifyCatalogAsync));
                // Deleting the file keeps an unverified cab from staying at CabFilePath, where a
                // later run with SkipDownload set would extract it.
                File.Delete(CabFilePath);
                return false;
            }

            Logger.Info("Catalog downloaded and verified.", nameof(DownloadAndVerifyCatalogAsync));
            return true;
        }
        catch (OperationCanceledException ex)
        {
            Logger.Error("ErrCode:CATDOW-100 Catalog download canceled.", ex, nameof(DownloadAndVerifyCatalogAsync));
            return false;
        }
    }
}
