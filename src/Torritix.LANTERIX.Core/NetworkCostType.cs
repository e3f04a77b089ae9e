/*
 * Network cost flags, where base cost values and higher condition bits combine with bitwise OR.
 */
using System;

namespace Torritix.LANTERIX.Core
{
    [Serializable]
    [Flags]
    public enum NetworkCostType
    {
        Unknown = 0,
        Unrestricted = 1,
        Fixed = 2,
        Variable = 4,
        /// <summary>
        /// Condition flags start at bit 16, so they never overlap the base cost bits.
        /// </summary>
        OverDataLimit = 0x10000,
        Congested = 0x20000,
        Roaming = 0x40000,
        ApproachingDataLimit = 0x80000,
    }
}
