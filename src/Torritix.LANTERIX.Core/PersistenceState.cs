/*
 * Off/on flag with explicit integer values 0 and 1.
 */
namespace Torritix.LANTERIX.Core
{
    public enum PersistenceState
    {
        Disabled = 0,
        Enabled = 1,
    }
}
