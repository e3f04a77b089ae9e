using System.Threading;
using System.Threading.Tasks;

namespace Torritix.LANTERIX.Core.Interfaces
{
    /// <summary>
    /// Downloads with exponential backoff between attempts; returns true only when a download
    /// finally succeeds.
    /// </summary>
    public interface IDownloadRetryOperation
    {
        /// <summary>
        /// download with retry logic
        /// </summary>
        /// <param name="url"></param>
        /// <param name="destinationPath"></param>
        /// <param name="cancellationToken"></param>
        /// <param name="appId"></param>
        /// <param name="component"></param>
        /// <returns></returns>
        Task<bool> DownloadWithExponentialBackoffRetryAsync(string url, string destinationPath, CancellationToken cancellationToken, string appId, SoftwareComponent component);
    }
}
