/*
 * Decides whether BIOS persistence is on by reading the enumeration attribute named by
 * PersistenceName and comparing its current value with "Enabled". Each successful read is
 * remembered under the ApplicationData registry key: an enabled result writes the PersistenceState
 * value, a disabled one deletes it. When the live read throws, the stored value stands in for it,
 * so a machine last seen enabled still reports true, while a missing or unreadable stored value
 * gives false. Registry write failures never change the returned result.
 */
using Torritix.LANTERIX.Core.Application_Constants;
using Torritix.LANTERIX.Core.BiosAttributes;
using Torritix.LANTERIX.Core.Configuration;
using Torritix.LANTERIX.Logger.Interface;
using Torritix.LANTERIX.Logger.Helper;
using Microsoft.Win32;
using System;
using System.Management;
using System.Threading.Tasks;

namespace Torritix.LANTERIX.Core.Prerequisite_Checkers
{
    /// <summary>
    /// Checks the BIOS Persistence setting against the target platform support.
    /// </summary>
    public class CheckBIOS_PersistenceEnabled : IPrerequisiteCheck
    {
        /// <summary>
        /// Gets the name of the prerequisite check.
        /// </summary>
        public string Name { get; } = ApplicationConstants.BIOS_PersistenceSupportedPlatform_Check;
        internal static ILog Logger = LogFactory.GetLogger(typeof(CheckBIOS_PersistenceEnabled));
        private const string PersistenceName = "DcsdSwDvc";

        /// <summary>
        /// Asynchronously determines if the prerequisite check has been met.
        /// </summary>
        /// <returns>True if the check is successful, otherwise false.</returns>
        public Task<bool> IsMetAsync()
        {
            var biosAttribute = BiosAttributeManager.GetEnumerationAttribute(PersistenceName);
            return Task.FromResult(IsBIOSPersistenceEnabled(biosAttribute));
        }

        /// <summary>
        /// Checks if the BIOS Persistence setting is enabled.
        /// </summary>
        /// <param name="biosAttribute">The BIOS attribute to check.</param>
        /// <returns>True if BIOS Persistence is enabled, otherwise false.</returns>
        internal bool IsBIOSPersistenceEnabled(IBiosAttribute biosAttribute)
        {
            // Null means the live setting could not be read at all, which is distinct from a read
            // that returned disabled; BackupPersistenceState branches on this difference.
            bool? enabled = null;
            try
            {
                string currentvalue = biosAttribute.CurrentValue;
                Logger.Debug("BIOS Persistence setting: " + currentvalue, nameof(IsBIOSPersistenceEnabled));
                // The comparison ignores case, so "ENABLED" counts as on, while any other text,
                // such as "Disabled", gives false.
                if (currentvalue.Equals("Enabled", StringComparison.InvariantCultureIgnoreCase))
                {
                    enabled = true;
                }
                else
                {
                    enabled = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception here, including one from a null attribute or a null CurrentValue,
                // leaves enabled null so the stored registry state is used instead.
                Logger.Error("ErrCode:BIOSPRTNT-103 Failed to get BIOS Persistence setting.", ex, nameof(IsBIOSPersistenceEnabled));
            }

            return BackupPersistenceState(enabled);
        }

        /// <summary>
        /// Backs up the persistence state and returns the value.
        /// </summary>
        /// <param name="enabled">The enabled state to backup.</param>
        /// <returns>The enabled state.</returns>
        private bool BackupPersistenceState(bool? enabled)
        {
            // This branch runs only when the live BIOS value could not be read.
            if (!enabled.HasValue)
            {
                PersistenceState state = PersistenceState.Disabled; // default state
                bool result;
                try
                {
                    object obj = RegistryManager.ReadValue(ApplicationData.RegistryKey, ApplicationRegName.PersistenceState);
                    // Enum.TryParse is called without ignoreCase, so the stored text must match a
                    // member name exactly, as the "Enabled" written below does; a missing value or
                    // unmatched text throws into the catch.
                    if (obj == null || !Enum.TryParse(obj.ToString(), out state))
                    {
                        throw new NotSupportedException("Unable to read previous BIOS Persistence setting.");
                    }
                }
                catch
                {
                    Logger.Info("ErrCode:BIOSPRTNT-101 BIOS Persistence is not available, use default setting OFF.", nameof(BackupPersistenceState));
                    // The catch treats the thrown NotSupportedException and any registry error
                    // alike, reporting persistence as off.
                    return false;
                }

                result = state == PersistenceState.Enabled;
                Logger.Info("BIOS Persistence is not available, use previous setting " + (result ? "ON" : "OFF") + ".", nameof(BackupPersistenceState));

                return result;
            }

            // Registry failures here only affect the stored copy; the live value is still
            // returned, and an access-denied error is dropped without a log entry.
            try
            {
                // Enabled is stored as text, while disabled removes the value, so a later fallback
                // finds nothing and reports false, the same answer as a stored disabled state.
                if (enabled.Value)
                {
                    // The key is created first because AddRegistryKey opens an existing key and
                    // silently does nothing when it is absent.
                    RegistryManager.CreateRegistryKey(ApplicationData.RegistryKey);
                    RegistryManager.AddRegistryKey(ApplicationData.RegistryKey, ApplicationRegName.PersistenceState, PersistenceState.Enabled.ToString(), RegistryValueKind.String);
                }
                else
                {
                    RegistryManager.DeleteValue(ApplicationData.RegistryKey, ApplicationRegName.PersistenceState);
                }
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:BIOSPRTNT-102 Failed to backup BIOS Persistence state.", ex, nameof(BackupPersistenceState));
            }

            Logger.Info("BIOS Persistence is " + (enabled.Value ? "ON" : "OFF") + ".", nameof(BackupPersistenceState));
            return enabled.Value;
        }
    }
}
