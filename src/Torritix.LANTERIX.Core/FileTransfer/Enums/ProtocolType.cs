using System;

namespace Torritix.LANTERIX.Core.FileTransfer.Enums
{
    /// <summary>
    /// Enum that identifies the Web protocol type
    /// </summary>
    public enum ProtocolType
    {
        /// <summary>
        /// Later members continue from 0, so HTTP is 1 and HTTPS is 2.
        /// </summary>
        UNKNOWN = 0,
        HTTP,
        HTTPS
    }
}
