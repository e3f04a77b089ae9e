/*
 * Error codes for sub-agent start-up failure and unhandled failures.
 */
namespace Torritix.LANTERIX.Core
{
    public static class SubAgentInitErrorCodes
    {
        public const string OnStartUpFailure = "AGNTINIT-100";
        public const string UnhandledFailure = "AGNTINIT-101";
    }
}
