namespace Torritix.LANTERIX.Core.Interfaces
{
    /// <summary>
    /// Returns the manifest built from the XML found under directoryPath.
    /// </summary>
    public interface IManifestProvider
    {
        /// <summary>
        /// function to deserilize the xml
        /// </summary>
        /// <param name="directoryPath"></param>
        /// <returns></returns>
        Manifest GetManifest(string directoryPath);
    }
}
