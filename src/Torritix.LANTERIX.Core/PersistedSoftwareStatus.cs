/*
 * Two-state installed flag whose explicit numbers keep its integer values fixed.
 */
namespace Torritix.LANTERIX.Core
{
    public enum PersistedSoftwareStatus
    {
        NotInstalled = 0,
        Installed = 1,
    }
}
