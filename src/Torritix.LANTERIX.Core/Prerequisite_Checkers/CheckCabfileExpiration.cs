using Torritix.LANTERIX.Logger.Interface;
using Torritix.LANTERIX.Core.Application_Constants;
using Torritix.LANTERIX.Core.Interfaces;
using System;
using System.IO;
using System.Threading.Tasks;
using Torritix.LANTERIX.Logger.Helper;

namespace Torritix.LANTERIX.Core.Prerequisite_Checkers
{
    /// <summary>
    /// Checks if the catalog cab file exists and if it's not older than the specified expiration period.
    /// </summary>
    public class CheckCabfileExpiration : IPrerequisiteCheck
    {
        /// <summary>
        /// IsMetAsync returns true when a new catalog is needed: the cab is missing, at least a day
        /// old, or unreadable.
        /// </summary>
        internal static ILog Logger = LogFactory.GetLogger(typeof(CheckCabfileExpiration));
        private readonly ICatalogDownloader _catalogDownloader;

        /// <summary>
        /// Gets the name of the prerequisite check.
        /// </summary>
        public string Name { get; } = ApplicationConstants.DCSDCabFileAging;

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckCabfileExpiration"/> class.
        /// </summary>
        /// <param name="catalogDownloader">The catalog downloader.</param>
        public CheckCabfileExpiration(ICatalogDownloader catalogDownloader)
        {
            // No null check is made here. A null downloader throws inside IsCabFileExpired and is
            // reported as expired.
            _catalogDownloader = catalogDownloader;
        }

        /// <summary>
        /// Asynchronously determines if the prerequisite check has been met.
        /// </summary>
        /// <returns>True if the check is successful, otherwise false.</returns>
        public Task<bool> IsMetAsync()
        {
            return Task.FromResult(IsCabFileExpired());
        }

        /// <summary>
        /// Checks if the catalog cab file exists and if it's not older than the specified expiration period.
        /// </summary>
        /// <returns>True if the cab file is missing, older than the specified expiration period or cannot be accessed, otherwise false.</returns>
        private bool IsCabFileExpired()
        {
            try
            {
                string cabFilePath = _catalogDownloader.CabFilePath;
                // File.Exists also returns false for a null, empty or invalid path or when access
                // is denied. All of these count as missing.
                if (!File.Exists(cabFilePath))
                {
                    Logger.Info("Catalog cab file not found", nameof(IsCabFileExpired));
                    return true;
                }

                // The <= makes exactly one day old count as expired. A file written yesterday at
                // 10:00 is expired at 10:00 today and fresh at 09:59. A future write time counts
                // as fresh.
                if (File.GetLastWriteTime(cabFilePath) <= DateTime.Now.AddDays(-1))
                {
                    Logger.Info("Catalog cab file is older than the configured expiration period", nameof(IsCabFileExpired));
                    return true;
                }

                Logger.Info("Catalog cab file is not older than the configured expiration period", nameof(IsCabFileExpired));
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:CABEX-103 Exception while accessing Catalog cab file", ex, nameof(IsCabFileExpired));
                // Any error also reports the catalog as expired.
                return true;
            }
        }
    }
}
