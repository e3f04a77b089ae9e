using Torritix.LANTERIX.Core.Application_Constants;
using Torritix.LANTERIX.Core.Configuration;
using Torritix.LANTERIX.Logger.Interface;
using Torritix.LANTERIX.Logger.Helper;
using System;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace Torritix.LANTERIX.Core.Prerequisite_Checkers
{
    /// <summary>
    /// Checks if the software has been run within the configured time and sets the last run time if it has not.
    /// </summary>
    public class CheckApplicationLastRunTime : IPrerequisiteCheck
    {
        /// <summary>
        /// Limits runs to once per rolling day, using a timestamp stored under HKEY_LOCAL_MACHINE.
        /// The window is fixed at one day in this code.
        /// </summary>
        internal static ILog Logger = LogFactory.GetLogger(typeof(CheckApplicationLastRunTime));

        /// <summary>
        /// Gets the name of the prerequisite check.
        /// </summary>
        public string Name { get; } = ApplicationConstants.DCSDLastRebootCheck;

        /// <summary>
        /// Asynchronously determines if the prerequisite check has been met.
        /// </summary>
        /// <returns>True if the last run time is more than the configured time ago, otherwise false.</returns>
        public async Task<bool> IsMetAsync()
        {
            return await IsApplicationLastRanAsync();
        }

        /// <summary>
        /// Asynchronously checks if the software has been run within the configured time.
        /// </summary>
        /// <returns>True if the last run time is more than the configured time ago, otherwise false.</returns>
        public Task<bool> IsApplicationLastRanAsync()
        {
            try
            {
                // Local time is used for both the stored value and the comparison, so clock or
                // daylight-saving changes shift the window.
                DateTime nowTime = DateTime.Now;
                DateTime lastRunTime = GetLastRunTimeFromRegistry();
                // MinValue means the timestamp is absent or unreadable, and the run is allowed. If
                // the last run was yesterday at 09:00, a check today at 08:59 returns false and
                // one at 09:00 returns true. A stored time later than now stays blocking until one
                // day after that stored time.
                if (lastRunTime != DateTime.MinValue && lastRunTime > nowTime.AddDays(-1))
                {
                    Logger.Info($"Last run time is within the configured hours: {lastRunTime}", nameof(IsApplicationLastRanAsync));
                    return Task.FromResult(false);
                }
                else
                {
                    Logger.Info($"Last run time exceeded the configured hours: {lastRunTime}", nameof(IsApplicationLastRanAsync));
                    // The timestamp is written during the check itself. A second check right after
                    // a true result returns false.
                    SetLastRunTimeInRegistry(nowTime);
                    return Task.FromResult(true);
                }
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:LSTRN-100 Exception: ", ex, nameof(IsApplicationLastRanAsync));
                // Any failure blocks the run.
                return Task.FromResult(false);
            }
        }

        /// <summary>
        /// Gets the last run time from the registry.
        /// </summary>
        /// <returns>The last run time, or DateTime.MinValue if the value was not found in the registry.</returns>
        public DateTime GetLastRunTimeFromRegistry()
        {
            try
            {
                // RegistryManager.ReadValue already returns null on error, so the catch below
                // mainly guards parsing.
                object value = RegistryManager.ReadValue(ApplicationData.RegistryKey, ApplicationRegName.LastRuntime);
                if (value != null)
                {
                    // A value stored with a non-string kind is treated as absent.
                    string strValue = value as string;
                    // Expects the "yyyy-MM-dd HH:mm:ss" text written by SetLastRunTimeInRegistry.
                    // No time zone is stored, so the value is read back as local time with
                    // whole-second precision.
                    if (strValue != null && DateTime.TryParse(strValue, out DateTime result))
                    {
                        return result;
                    }
                }

                return DateTime.MinValue;
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:REGCHK-102 Exception while getting last run time from registry", ex, nameof(GetLastRunTimeFromRegistry));
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Sets the last run time in the registry.
        /// </summary>
        /// <param name="time">The time to set as the new last run time.</param>
        public void SetLastRunTimeInRegistry(DateTime time)
        {
            try
            {
                // The key must exist first, because AddRegistryKey skips silently when the key is
                // missing. Only CreateRegistryKey rethrows, so it is the path to the access-denied
                // handler below.
                RegistryManager.CreateRegistryKey(ApplicationData.RegistryKey);
                RegistryManager.AddRegistryKey(ApplicationData.RegistryKey, ApplicationRegName.LastRuntime, time.ToString("yyyy-MM-dd HH:mm:ss"), RegistryValueKind.String);
            }
            catch (UnauthorizedAccessException uex)
            {
                // Nothing is written on this path. The stored time stays as it was, so the next
                // check compares against the old value or passes again.
                Logger.Error("ErrCode:REGCHK-104 Registry access denied. Updating Registry for Current User.", uex, nameof(SetLastRunTimeInRegistry));
            }
            catch (Exception ex)
            {
                // Log if there is an exception while setting last run time
                Logger.Error("ErrCode:REGCHK-103 Exception while setting last run time in registry", ex, nameof(SetLastRunTimeInRegistry));
            }
        }
    }
}
