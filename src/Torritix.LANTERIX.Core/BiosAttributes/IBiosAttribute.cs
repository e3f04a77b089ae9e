/*
 * One named BIOS setting in a WMI class, read and written as text.
 */
namespace Torritix.LANTERIX.Core.BiosAttributes;

public interface IBiosAttribute
{
    string Class { get; }
    string Name { get; }
    string CurrentValue { get; set; }
}
