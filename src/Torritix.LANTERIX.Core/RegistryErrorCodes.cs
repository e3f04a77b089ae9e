/*
 * Error codes for registry failures: creating or adding keys, reading, writing or deleting values,
 * deleting keys, and general access, numbered REGCHK-100 to REGCHK-106.
 */
namespace Torritix.LANTERIX.Core
{
    public static class RegistryErrorCodes
    {
        public const string RegistryKeyCreationFailure = "REGCHK-100";
        public const string RegistryKeyAdditionFailure = "REGCHK-101";
        public const string RegistryValueReadFailure = "REGCHK-102";
        public const string RegistryValueWriteFailure = "REGCHK-103";
        public const string RegistryAccessFailure = "REGCHK-104";
        public const string RegistryKeyDeletionFailure = "REGCHK-105";
        public const string RegistryValueDeletionFailure = "REGCHK-106";


    }

}
