/*
 * Error code for an input parameter that is empty or whitespace.
 */
namespace Torritix.LANTERIX.Core
{
    public static class InputParamterCommonErrorCodes
    {
        public const string EmptyOrWhitespaceInput = "IMPTPARM-100";
    }
}
