/*
 * Exposes the two static NetworkInterface queries through an instance, so MeteredConnectionChecker
 * can be given another implementation.
 */
using System.Net.NetworkInformation;

namespace Torritix.LANTERIX.Core.Prerequisite_Checkers
{
    public class NetworkInterfaceWrapper : INetworkInterfaceWrapper
    {
        public bool GetIsNetworkAvailable()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        public NetworkInterface[] GetAllNetworkInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces();
        }
    }
}
