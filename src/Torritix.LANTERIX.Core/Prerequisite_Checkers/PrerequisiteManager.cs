/*
 * Runs the configured prerequisite checks one after another and reports whether all of them pass.
 */
using Torritix.LANTERIX.Logger.Interface;
using Torritix.LANTERIX.Logger.Helper;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace Torritix.LANTERIX.Core.Prerequisite_Checkers
{
    public class PrerequisiteManager
    {
        internal static ILog Logger = LogFactory.GetLogger(typeof(PrerequisiteManager));

        private readonly List<IPrerequisiteCheck> _checks;

        public PrerequisiteManager(IEnumerable<IPrerequisiteCheck> checks)
        {
            // Copying to a list evaluates a lazy sequence, such as the factory's filter, exactly
            // once, here.
            _checks = checks.ToList();
        }

        public async Task<bool> AreAllPrerequisitesMetAsync()
        {
            try
            {
                // The loop stops at the first failing check, so later checks never run. An empty
                // list returns true, and an exception from any check returns false.
                foreach (var check in _checks)
                {
                    var result = await check.IsMetAsync();
                    if (!result)
                    {
                        Logger.Warning("Prerequisite check result of " + check.Name + " is false", nameof(AreAllPrerequisitesMetAsync));
                        return false;
                    }
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:PRQST-100 Error in prerequisite check", ex, nameof(AreAllPrerequisitesMetAsync));
                return false;
            }
        }
    }

}
