/*
 * Instance wrapper over network availability and interface listing, so both can be substituted.
 */
using System.Net.NetworkInformation;

namespace Torritix.LANTERIX.Core.Prerequisite_Checkers;

public interface INetworkInterfaceWrapper
{
    bool GetIsNetworkAvailable();

    NetworkInterface[] GetAllNetworkInterfaces();
}
