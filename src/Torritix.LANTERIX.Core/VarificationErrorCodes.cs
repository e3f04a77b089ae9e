/*
 * Error codes for verifying the installer file, OS architecture, system and supported OS, plus a
 * general one, numbered VRFCTN-100 to 104.
 */
namespace Torritix.LANTERIX.Core
{
    public static class VarificationErrorCodes
    {
        public const string installerFileVarificationFailure = "VRFCTN-100";
        public const string osArchitectureVarificationFailure = "VRFCTN-101";
        public const string systemVarificationFailure = "VRFCTN-102";
        public const string supportedOSVarificationFailure = "VRFCTN-103";
        public const string varificationFailure = "VRFCTN-104";
    }
}
