/*
 * Error code named for an out-of-memory failure in the manifest provider.
 */
using System;

namespace Torritix.LANTERIX.Core
{
   public static class ManifestProviderErrorCodes
    {
        public const string OutOfMemoryException = "MANPRO-100";
    }
}
