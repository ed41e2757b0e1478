using System;
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using Evmeto.Cherwell.Domain.ModuleConfig;

namespace Evmeto.Cherwell.Library.Domain
{
    /// <summary>
    /// The record types of one Cherwell server, read from its business object summaries.
    /// </summary>
    public class ModuleConfig
    {
        private ModuleConfig(IEnumerable<BusinessObject> businessObjects)
        {
            BusinessObjects = businessObjects.ToList();
        }

        public IList<BusinessObject> BusinessObjects { get; }

        public static ModuleConfig Create(ConnectionProperties connection)
        {
            return new ModuleConfig(new CherwellClient(connection).GetObjectSummaries()
                .Select(summary => new BusinessObject(summary.Name, summary.DisplayName, summary.IsGroupLeader)));
        }

        /// <summary>
        /// The record type is matched on its name or display name, ignoring case, as the server
        /// matches names.
        /// </summary>
        public BusinessObject GetBusinessObject(string recordType)
        {
            var businessObject = BusinessObjects.FirstOrDefault(bo =>
                string.Equals(bo.Name, recordType, StringComparison.OrdinalIgnoreCase) || string.Equals(bo.DisplayName, recordType, StringComparison.OrdinalIgnoreCase));
            if (businessObject == null)
            {
                throw new RuntimeException("Could not locate business object for: " + recordType + ".");
            }

            return businessObject;
        }
    }
}
