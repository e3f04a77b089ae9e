/*
 * Error codes for a failed prerequisite check and for failing to create the prerequisite manager.
 */
namespace Torritix.LANTERIX.Core
{
    public static class PrerequisiteErrorCodes
    {
        public const string PrerequisiteCheckError = "PRQST-100";
        public const string PrerequisiteManagerCreationFailure = "PRQST-101";
    }
}
