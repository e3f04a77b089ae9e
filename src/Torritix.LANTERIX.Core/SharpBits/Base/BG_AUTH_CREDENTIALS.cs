/*
 * Sequential native layout of BITS authentication data: target, scheme, then the credential union,
 * with an explicit size of 16 bytes.
 */
using System.Runtime.InteropServices;

namespace SharpBits.Base
{
    [StructLayout(LayoutKind.Sequential, Size = 16)]
    internal struct BG_AUTH_CREDENTIALS
    {
        public BG_AUTH_TARGET Target;
        public BG_AUTH_SCHEME Scheme;
        public BG_AUTH_CREDENTIALS_UNION Credentials;
    }
}
