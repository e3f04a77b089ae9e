/*
 * Treats the connection as acceptable only if a network is available and no qualifying interface
 * looks metered. IsMetAsync first asks the injected wrapper for availability and for the interface
 * list, and fails when either is missing or empty. IsConnectionMeteredAsync then walks the
 * interfaces. Each one that is up and is neither loopback nor tunnel counts as metered if its
 * speed is low or the queried network cost is fixed or variable.
 */
using System;
using System.Linq;
using System.Net.NetworkInformation;
using Torritix.LANTERIX.Logger.Interface;
using Torritix.LANTERIX.Logger.Helper;
using System.Threading.Tasks;


namespace Torritix.LANTERIX.Core.Prerequisite_Checkers
{
    public class MeteredConnectionChecker : IPrerequisiteCheck
    {
        internal static ILog Logger = LogFactory.GetLogger(typeof(MeteredConnectionChecker));

        public string Name { get; } = nameof(MeteredConnectionChecker);

        private readonly INetworkInterfaceWrapper _networkInterfaceWrapper;

        public MeteredConnectionChecker(INetworkInterfaceWrapper networkInterfaceWrapper)
        {
            _networkInterfaceWrapper = networkInterfaceWrapper;
        }

        public async Task<bool> IsMetAsync()
        {
            if (!_networkInterfaceWrapper.GetIsNetworkAvailable())
            {
                Logger.Info("No network connection available", nameof(IsMetAsync));
                return false;
            }

            var networkInterfaces = _networkInterfaceWrapper.GetAllNetworkInterfaces();
            if (networkInterfaces == null || !networkInterfaces.Any())
            {
                Logger.Warning("No active network interfaces found.", nameof(IsMetAsync));
                return false;
            }

            // The result is inverted because the prerequisite is met when the connection is not
            // metered. An exception during the scan yields false, so it counts as met.
            bool isMetered = await IsConnectionMeteredAsync(networkInterfaces);
            return !isMetered;
        }

        public async Task<bool> IsConnectionMeteredAsync(NetworkInterface[] networkInterfaces)
        {
            try
            {
                foreach (var networkInterface in networkInterfaces)
                {
                    // Interfaces that are down, loopback or tunnel are skipped. If none qualify,
                    // the method returns false, meaning not metered.
                    if (networkInterface.OperationalStatus == OperationalStatus.Up &&
                        networkInterface.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                        networkInterface.NetworkInterfaceType != NetworkInterfaceType.Tunnel)
                    {
                        uint costType = 0;
                        // Speed is in bits per second. A 10 Mbps adapter reports 10,000,000 and
                        // counts as metered; a 100 Mbps adapter reports 100,000,000 and passes
                        // this test.
                        bool isSpeedLow = networkInterface.Speed < 20_000_000; // <20 Mbps
                        // The cost query takes nothing from the interface being examined. costType
                        // only seeds the parameter, which GetCost overwrites.
                        bool isCostly = await IsNetworkCostlyAsync(costType);

                        if (isSpeedLow || isCostly)
                        {
                            Logger.Info("Network interface is metered.", nameof(IsConnectionMeteredAsync));
                            return true;
                        }
                    }
                }
                Logger.Info("No metered connections detected.", nameof(IsConnectionMeteredAsync));
                return false;
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:NETCHK-103 Exception occurred: ", ex, nameof(IsConnectionMeteredAsync));
                return false;
            }
        }

        private async Task<bool> IsNetworkCostlyAsync(uint networkCost)
        {
            try
            {
                var networkCostManager = new NetworkListManager();

                // The out argument writes the captured parameter inside the lambda, so after the
                // await networkCost holds the queried cost.
                await Task.Run(() => networkCostManager.GetCost(out networkCost, IntPtr.Zero));

                var costType = (NetworkCostType)networkCost;
                Logger.Info($"Network cost type: {costType}", nameof(IsNetworkCostlyAsync));

                // The cost is a set of flags; unrestricted or unknown cost types count as not
                // costly whatever else is set, and a failed query also returns false.
                return costType.HasFlag(NetworkCostType.Fixed) || costType.HasFlag(NetworkCostType.Variable);
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:NETCHK-104 Error determining network cost: ", ex, nameof(IsNetworkCostlyAsync));
                return false;
            }
        }

    }
}
