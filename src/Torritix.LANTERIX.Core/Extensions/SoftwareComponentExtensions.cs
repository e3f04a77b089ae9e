namespace Torritix.LANTERIX.Core.Extensions
{
    /// <summary>
    /// Extension methods for the catalog's software components.
    /// </summary>
    public static class SoftwareComponentExtensions
    {
        /// <summary>
        /// Gets the address to download the component from: with UseBaselocation, the catalog's
        /// base location and the component's path joined by one '/', https:// in front when the
        /// base location has no scheme; otherwise the component's path as it stands.
        /// </summary>
        /// <param name="component">The software component.</param>
        /// <param name="baseLocation">The catalog's base location.</param>
        public static string GetDownloadPath(this SoftwareComponent component, string baseLocation)
        {
            if (!component.UseBaselocation)
            {
                return component.Path;
            }

            string location = baseLocation.Contains("://") ? baseLocation : "https://" + baseLocation;
            return location.TrimEnd('/') + "/" + component.Path.TrimStart('/');
        }
    }
}
