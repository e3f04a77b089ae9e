/*
 * SRLZR-100 matches the literal that XMLSerializer writes into its deserialization error log.
 */
namespace Torritix.LANTERIX.Core
{
    public static class SerializerErrorCodes
    {
        public const string DeserializingFailure = "SRLZR-100";
    }
}
