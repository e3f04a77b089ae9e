using System;
using System.Collections.Generic;
using System.Linq;
using Torritix.LANTERIX.Core.Application_Constants;
using Torritix.LANTERIX.Logger.Helper;
using Torritix.LANTERIX.Logger.Interface;

namespace Torritix.LANTERIX.Operations.Process;

/// <summary>
/// Picks software components of the catalog.
/// </summary>
public class SWComponentFilterOperation
{
    internal static ILog Logger = LogFactory.GetLogger(typeof(SWComponentFilterOperation));

    /// <summary>
    /// Gets the manifest's components, in order, that are first points of contact (the
    /// sub-agent) when isOtaOnly and not otherwise, and whose installation phase is updateType,
    /// ignoring case.
    /// </summary>
    /// <returns>The components, or null when they cannot be read.</returns>
    public List<SoftwareComponent> GetSoftwareComponents(Manifest manifest, bool isOtaOnly, string updateType)
    {
        try
        {
            bool firstPointOfContact = isOtaOnly
                ? ApplicationConstants.DCSD_Subagent_FirstPointOfContact
                : ApplicationConstants.DCSD_Non_Subagent_SWcomponent_FirstPointOfContact;
            var components = (manifest.SoftwareComponent ?? new List<SoftwareComponent>())
                .Where(component => component.FirstPointOfContact == firstPointOfContact
                                 && string.Equals(component.InstallationPhase, updateType, StringComparison.OrdinalIgnoreCase))
                .ToList();
            Logger.Info($"{components.Count} software component(s) found for {updateType}.", nameof(GetSoftwareComponents));
            return components;
        }
        catch (Exception ex)
        {
            Logger.Error("ErrCode:SWCMP-100 Failed to filter software components.", ex, nameof(GetSoftwareComponents));
            return null;
        }
    }
}
