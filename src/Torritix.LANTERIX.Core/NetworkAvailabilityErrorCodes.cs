/*
 * Error codes for network prerequisites: connection, availability, interface listing,
 * metered-connection and network-cost checks, numbered NETCHK-100 to 104.
 */
namespace Torritix.LANTERIX.Core
{
    public static class NetworkAvailabilityErrorCodes
    {
        public const string NetworkConnectionFailure = "NETCHK-100";
        public const string NetworkNotAvilable = "NETCHK-101";
        public const string NetworkInterfacesNotAvilable = "NETCHK-102";
        public const string CheckMeteredConnectionFailure = "NETCHK-103";
        public const string DetermineNetworkCostFailure = "NETCHK-104";
    }
}
