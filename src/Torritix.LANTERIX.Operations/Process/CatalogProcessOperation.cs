/*
 * Turns the catalog into a Manifest in two steps that must run in order: the cab is downloaded and
 * verified, then it is extracted beside itself and its XML is read from the same folder.
 * HandleCatalogDownloadOperation runs both steps by calling
 * CabExtractionAndDeserializationOperation, which can also be called alone on a cab already in
 * place. Each registry skip flag leaves its step out, and the next step uses whatever files are
 * already in the folder. Success comes back as a bool, with the manifest passed back through ref.
 */
using System;
using System.IO;
using System.Threading;
using Torritix.LANTERIX.Core.Interfaces;
using Torritix.LANTERIX.Core.Prerequisite_Checkers;
using Torritix.LANTERIX.Logger.Helper;
using Torritix.LANTERIX.Logger.Interface;

namespace Torritix.LANTERIX.Operations.Process;

/// <summary>
/// Gets the catalog's manifest: downloads the catalog cab, extracts it and reads its XML. The
/// DebugConfig flags SkipDownload and SkipExtractFile skip those steps.
/// </summary>
public class CatalogProcessOperation
{
    internal static ILog Logger = LogFactory.GetLogger(typeof(CatalogProcessOperation));

    private readonly ICatalogDownloader _catalogDownloader;
    private readonly ICabExtractor _cabExtractor;
    private readonly IManifestProvider _manifestProvider;

    public CatalogProcessOperation(ICatalogDownloader catalogDownloader, ICabExtractor cabExtractor, IManifestProvider manifestProvider)
    {
        _catalogDownloader = catalogDownloader;
        _cabExtractor = cabExtractor;
        _manifestProvider = manifestProvider;
    }

    /// <summary>
    /// Extracts the catalog cab into its folder and reads the manifest from there.
    /// </summary>
    /// <returns>true when a manifest was read.</returns>
    public bool CabExtractionAndDeserializationOperation(CancellationToken token, ref Manifest manifest)
    {
        if (token.IsCancellationRequested)
        {
            Logger.Warning("ErrCode:CATEXT-100 Catalog processing canceled.", nameof(CabExtractionAndDeserializationOperation));
            return false;
        }

        // The same path the downloader writes to, so extraction works on the file just downloaded.
        string cabFilePath = _catalogDownloader.CabFilePath;
        string folder;
        try
        {
            folder = Path.GetDirectoryName(cabFilePath);
        }
        catch (Exception ex)
        {
            Logger.Error("ErrCode:CATEXT-102 Failed to get the catalog folder.", ex, nameof(CabExtractionAndDeserializationOperation));
            return false;
        }

        // GetDirectoryName gives null for a root path and an empty string for a bare file name;
        // both count as having no folder.
        if (string.IsNullOrEmpty(folder))
        {
            Logger.Error("ErrCode:CATEXT-102 Failed to get the catalog folder.", nameof(CabExtractionAndDeserializationOperation));
            return false;
        }

        if (RegistryCheck.CheckManifestFileRegistryExistsToSkipExtraction())
        {
            Logger.Info("Skipping catalog extraction.", nameof(CabExtractionAndDeserializationOperation));
        }
        else if (!_cabExtractor.ExtractCabFile(cabFilePath))
        {
            return false;
        }

        // manifest is written here even when the result is null; on the earlier returns the
        // caller's value is left as it was.
        manifest = _manifestProvider.GetManifest(folder);
        Logger.Info(manifest != null ? "Catalog manifest read." : "Catalog manifest could not be read.", nameof(CabExtractionAndDeserializationOperation));
        return manifest != null;
    }

    /// <summary>
    /// Downloads and verifies the catalog, then extracts it and reads its manifest.
    /// </summary>
    /// <returns>true when a manifest was read.</returns>
    public bool HandleCatalogDownloadOperation(CancellationToken token, ref Manifest manifest)
    {
        // With the skip flag set, the cab already at CabFilePath is extracted without a fresh
        // signature check.
        if (RegistryCheck.CheckCabFileRegistryExistsToSkipDownload())
        {
            Logger.Info("Skipping catalog download.", nameof(HandleCatalogDownloadOperation));
        }
        else
        {
            bool downloaded;
            try
            {
                // Blocks on the async download. GetResult rethrows the original exception rather
                // than an AggregateException, such as a UriFormatException from a bad catalog
                // address.
                downloaded = _catalogDownloader.DownloadAndVerifyCatalogAsync(token).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:CATEXT-103 Failed to wait for the catalog download.", ex, nameof(HandleCatalogDownloadOperation));
                return false;
            }

            if (!downloaded)
            {
                Logger.Error("ErrCode:CATEXT-101 Catalog download failed.", nameof(HandleCatalogDownloadOperation));
                return false;
            }
        }

        return CabExtractionAndDeserializationOperation(token, ref manifest);
    }
}
