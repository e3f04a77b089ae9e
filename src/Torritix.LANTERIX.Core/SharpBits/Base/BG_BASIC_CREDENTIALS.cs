/*
 * Basic credentials whose user name and secret are marshalled as pointers to null-terminated
 * UTF-16 strings.
 */
using System.Runtime.InteropServices;

namespace SharpBits.Base
{
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct BG_BASIC_CREDENTIALS
    {
        [MarshalAs(UnmanagedType.LPWStr)]
        internal string UserName;

        [MarshalAs(UnmanagedType.LPWStr)]
        internal string Credential;
    }   
}
