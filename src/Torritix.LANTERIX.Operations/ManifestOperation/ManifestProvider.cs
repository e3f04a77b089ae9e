using System;
using System.IO;
using Torritix.LANTERIX.Core.Application_Constants;
using Torritix.LANTERIX.Core.Common;
using Torritix.LANTERIX.Core.Interfaces;
using Torritix.LANTERIX.Logger.Helper;
using Torritix.LANTERIX.Logger.Interface;

namespace Torritix.LANTERIX.Operations.ManifestOperation;

/// <summary>
/// Reads the catalog's XML manifest.
/// </summary>
public class ManifestProvider : IManifestProvider
{
    internal static ILog Logger = LogFactory.GetLogger(typeof(ManifestProvider));

    private readonly XMLSerializer _serializer;

    public ManifestProvider(XMLSerializer serializer)
    {
        _serializer = serializer;
    }

    /// <summary>
    /// Reads DCSD_Catalog.xml in the folder; null when it is missing or cannot be read.
    /// </summary>
    public Manifest GetManifest(string directoryPath)
    {
        try
        {
            return _serializer.Deserialize<Manifest>(Path.Combine(directoryPath, ApplicationConstants.DCSDCatalogXmlFileName));
        }
        catch (OutOfMemoryException ex)
        {
            Logger.Error("ErrCode:MANPRO-100 Out of memory while reading the manifest.", ex, nameof(GetManifest));
            return null;
        }
    }
}
