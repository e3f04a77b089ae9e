/*
 * Error code for a failure while filtering software components.
 */
namespace Torritix.LANTERIX.Core
{
    public static class GetSoftwareComponentErrorCodes
    {
        public const string SwComponentFilterFailure = "SWCMP-100";
    }
}
