using System.Threading;
using System.Threading.Tasks;

namespace Torritix.LANTERIX.Core.Interfaces
{
    /// <summary>
    /// Downloads the catalog to CabFilePath and verifies it; returns false on failure or
    /// cancellation.
    /// </summary>
    public interface ICatalogDownloader
    {
        /// <summary>
        /// cabfile download location.
        /// </summary>
        string CabFilePath { get; }

        /// <summary>
        /// Downbloads and varifies the catalog
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        Task<bool> DownloadAndVerifyCatalogAsync(CancellationToken token);
    }
}
