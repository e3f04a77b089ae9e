using Torritix.LANTERIX.Core.FileTransfer.Enums;
using System;

namespace Torritix.LANTERIX.Core.FileTransfer
{
    /// <summary>
    /// This Class find the Protocol to be used while downloading.. the protocol is determined by seeing the weburi
    /// </summary>
    public static class ProtocolMapper
    {
        /// <summary>
        /// The comparison is exact and case-sensitive against the lowercase scheme constants; Uri
        /// normalises the scheme to lowercase. A null Uri throws.
        /// </summary>
        public static ProtocolType GetProtocolType(Uri remoteUri)
        {
            if (remoteUri.Scheme == Uri.UriSchemeHttp)
                return ProtocolType.HTTP;

            if (remoteUri.Scheme == Uri.UriSchemeHttps)
                return ProtocolType.HTTPS;

            return ProtocolType.UNKNOWN;
        }
    }
}
