/*
 * Result codes of the BIOS SetAttribute call; Unknown stands in for any unlisted value.
 */
namespace Torritix.LANTERIX.Core.BiosAttributes;

public enum BiosStatus
{
    Unknown = -1,
    Success = 0,
    Failed = 1,
    InvalidParameter = 2,
    AccessDenied = 3,
    NotSupported = 4,
    MemoryError = 5,
    ProtocolError = 6,
}
