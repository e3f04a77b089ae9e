using System.Runtime.InteropServices;

namespace SharpBits.Base
{
    // Union denoting the credentials to be used for the specified target
    [StructLayout(LayoutKind.Sequential, Size = 8)]
    internal struct BG_AUTH_CREDENTIALS_UNION
    {
        public BG_BASIC_CREDENTIALS Basic;        
    }
}
