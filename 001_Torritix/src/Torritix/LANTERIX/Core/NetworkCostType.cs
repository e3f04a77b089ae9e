using System;

namespace Torritix.LANTERIX.Core
{
    [Serializable]
    public enum NetworkCostType
    {
        Unknown = 0,
        Unrestricted = 1,
        Fixed = 2,
        Variable = 3,
        OverDataLimit = 4,
        Congested = 5,
        Roaming = 6,
        ApproachingDataLimit = 7,
    }
}
