using System;
using Torritix.LANTERIX.Core;

namespace Torritix.LANTERIX.Core.Interfaces;

/// <summary>
/// Checks installation by MSI upgrade code and keeps a persisted status for each code in the
/// registry.
/// </summary>
public interface ISoftwareComponentChecker
{

    /// <summary>
    /// Checks if a software is already installed on machine based on the MSI upgrade code
    /// </summary>
    /// <typeparam name="T">Softwareinstaller Type</typeparam>
    /// <param name="component">software installer object</param>
    /// <param name="getMsiUpgradeCode">function to fetch the msi upgrade code from T object</param>
    /// <param name="getPackageName">function to fetch the package name from the T object</param>
    /// <returns></returns>
    bool IsSoftwareInstalled<T>(
        T component,
        Func<T, string> getMsiUpgradeCode,
        Func<T, string> getPackageName);

    /// <summary>
    /// Fetches the persisted software status from the registry
    /// </summary>
    /// <param name="upgradeCode">msi upgrade code to fetch the status</param>
    /// <returns></returns>
    PersistedSoftwareStatus? IsSoftwarePersisted(string upgradeCode);

    /// <summary>
    /// Updates the persisted software status in the registry
    /// </summary>
    /// <param name="upgradeCode">Msiupgrad code to update</param>
    /// <param name="status">status i.e. persitance enabled or disabled</param>
    void UpdateSoftwarePersistedStatus(string upgradeCode, PersistedSoftwareStatus status);
}
