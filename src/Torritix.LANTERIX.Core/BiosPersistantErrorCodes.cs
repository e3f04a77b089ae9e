/*
 * Error codes for reading, finding, backing up and enabling BIOS persistence, numbered
 * BIOSPRTNT-100 to 103.
 */
namespace Torritix.LANTERIX.Core
{
    public static class BiosPersistantErrorCodes
    {
        public const string BiosPersistenceReadFailure = "BIOSPRTNT-100";
        public const string BiosPersistenceUnavailable = "BIOSPRTNT-101";
        public const string BiosPersistenceBackupFailure = "BIOSPRTNT-102";
        public const string BiosPersistenceNotEnabled = "BIOSPRTNT-103";
    }
}
