/*
 * Contract for extracting a CAB file from its path, returning a bool result.
 */
namespace Torritix.LANTERIX.Core.Interfaces
{
    public interface ICabExtractor
    {
        bool ExtractCabFile(string cabFilePath);
    }
}
