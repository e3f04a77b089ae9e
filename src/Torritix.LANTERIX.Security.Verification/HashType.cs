/*
 * Names five hash algorithms, MD5 through SHA512, as enum values.
 */
namespace Torritix.LANTERIX.Security.Verification
{
    public enum HashType
    {
        MD5,
        SHA1,
        SHA256,
        SHA384,
        SHA512
    }
}
