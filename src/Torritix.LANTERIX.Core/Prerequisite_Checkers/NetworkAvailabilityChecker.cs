using Torritix.LANTERIX.Core.Application_Constants;
using Torritix.LANTERIX.Logger.Helper;
using Torritix.LANTERIX.Logger.Interface;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace Torritix.LANTERIX.Core.Prerequisite_Checkers
{
    /// <summary>
    /// Checks whether the Machine is connected to network.
    /// </summary>
    public class NetworkAvailabilityChecker : IPrerequisiteCheck
    {
        internal static ILog Logger = LogFactory.GetLogger(typeof(NetworkAvailabilityChecker));

        /// <summary>
        /// The factory matches this name, case-insensitively, against the enabled check list.
        /// </summary>
        public string Name { get; } = ApplicationConstants.DCSDCheckNetworkAvailability;

        /// <summary>
        /// Checks if the internet connection is available.
        /// </summary>
        /// <returns>true if internet is available else false</returns>
        public async Task<bool> IsMetAsync()
        {
            return await IsInternetAvailableAsync();
        }

        public async Task<bool> IsInternetAvailableAsync()
        {
            try
            {
                var interfaces = GetValidNetworkInterfaces().ToList();
                // Returns false when no interface is up apart from tunnels and loopback.
                if (interfaces.Count <= 0)
                {
                    Logger.Warning("No network interfaces found.", nameof(IsInternetAvailableAsync));
                    return false;
                }
                // Requires at least one interface that has both sent and received traffic; a link
                // that is up but unused does not count.
                return interfaces.Any(IsInterfaceOperational);
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:NETCHK-101 Exception occurred: ", ex, nameof(IsInternetAvailableAsync));
            }
            return false;
        }

        /// <summary>
        /// Gets valid network interfaces based on operational status and type.
        /// </summary>
        /// <returns>List of valid network interfaces.</returns>
        public virtual IEnumerable<NetworkInterface> GetValidNetworkInterfaces()
        {
            // The null-coalescing guards against a null array; the result is lazy, so the filter
            // runs when ToList enumerates it.
            return NetworkInterface.GetAllNetworkInterfaces()?
                .Where(face => face.OperationalStatus == OperationalStatus.Up
                               && face.NetworkInterfaceType != NetworkInterfaceType.Tunnel
                               && face.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                   ?? Array.Empty<NetworkInterface>();
        }

        /// <summary>
        /// Determines if a network interface is operational based on traffic statistics.
        /// </summary>
        /// <param name="face">The network interface to check.</param>
        /// <returns>True if the interface is operational, false otherwise.</returns>
        public bool IsInterfaceOperational(NetworkInterface face)
        {
            var stats = face.GetIPStatistics();
            // Counters are cumulative since the adapter started, so any past traffic in both
            // directions passes.
            return stats.BytesReceived > 0 && stats.BytesSent > 0;
        }
    }
}
