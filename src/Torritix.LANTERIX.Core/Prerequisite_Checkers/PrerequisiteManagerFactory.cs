/*
 * Builds a PrerequisiteManager holding only the checks whose Name appears in the enabled list,
 * compared ignoring case. The result keeps the order of the full list, and repeated names do not
 * duplicate a check.
 */
using Torritix.LANTERIX.Logger.Interface;
using Torritix.LANTERIX.Logger.Helper;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Torritix.LANTERIX.Core.Prerequisite_Checkers
{
    public class PrerequisiteManagerFactory
    {
        internal static ILog Logger = LogFactory.GetLogger(typeof(PrerequisiteManagerFactory));

        private readonly IEnumerable<IPrerequisiteCheck> _allChecks;

        public PrerequisiteManagerFactory(IEnumerable<IPrerequisiteCheck> allChecks)
        {
            _allChecks = allChecks;
        }

        public PrerequisiteManager Create(string[] enabledCheckNames)
        {
            try
            {
                // Where is lazy, so a null enabledCheckNames only throws when the manager's
                // constructor lists the sequence, which is still inside this try. The fallback
                // manager has no checks and therefore reports all prerequisites met.
                var filteredChecks = _allChecks.Where(c => enabledCheckNames.Contains(c.Name, StringComparer.OrdinalIgnoreCase));
                return new PrerequisiteManager(filteredChecks);
            }
            catch (Exception ex)
            {
                Logger.Error("ErrCode:PRQST-101 Exception: ", ex, nameof(Create));
                return new PrerequisiteManager(Array.Empty<IPrerequisiteCheck>());
            }       
        }

    }
}
