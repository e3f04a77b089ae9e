/*
 * COM declarations for querying network cost. new NetworkListManager() creates the COM object by
 * its class GUID, and GetCost returns cost flags for the given destination address pointer.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Torritix.LANTERIX.Core.Prerequisite_Checkers;

[ComImport]
[Guid("DCB00C01-570F-4A9B-8D69-199FDBA5723B")]
[ClassInterface(ClassInterfaceType.None)]
public class NetworkListManager : INetworkCostManager
{
    [MethodImpl(MethodImplOptions.InternalCall)]
    public extern virtual void GetCost(out uint pCost, [In] IntPtr pDestIPAddr);
}

[ComImport]
[Guid("DCB00008-570F-4A9B-8D69-199FDBA5723B")]
[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
public interface INetworkCostManager
{
    void GetCost(out uint pCost, [In] IntPtr pDestIPAddr);
}
