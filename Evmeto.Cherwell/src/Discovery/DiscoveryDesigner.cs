extern alias library;
using System.Collections.Generic;
using System.Linq;
using library.Evmeto.Cherwell.Library.Data;
using library.Evmeto.Cherwell.Library.Domain;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.IntegrationModule.Discovery;

namespace Evmeto.Cherwell.Discovery
{
    ///<summary>
    /// Base of the record designers: the Record Type choice and the server lookups that the designs use.
    ///</summary>
    public abstract class DiscoveryDesigner : IDesigner
    {
        private readonly ICherwellClient _cherwellClient;

        protected DiscoveryDesigner(ICherwellClient cherwellClient)
        {
            _cherwellClient = cherwellClient;
        }

        protected ModuleConfig ModuleConfig => ModuleConfig.Create(_cherwellClient.Connection);

        public abstract void DesignActivity(IDesignContext context);

        /// <summary>
        /// The display names offered for "Record Type".
        /// </summary>
        protected abstract IEnumerable<string> GetDisplayRecordTypes();

        /// <summary>
        /// Offers the record types and returns the chosen one, or an empty string when none is chosen.
        /// </summary>
        protected string DesignRecordType(IDesignContext context)
        {
            var recordType = context.Properties.GetValueOrDefault("Record Type") ?? string.Empty;
            context.AddDiscovery("Record Type")
                .WithValue(recordType)
                .WithValues(GetDisplayRecordTypes());
            return recordType;
        }

        protected string GetObjectName(string displayName)
        {
            return GetObjectName(_cherwellClient, displayName);
        }

        /// <summary>
        /// The internal name of the record type with the given display name.
        /// </summary>
        internal static string GetObjectName(ICherwellClient cherwellClient, string displayName)
        {
            var summary = cherwellClient.GetObjectSummaries().FirstOrDefault(s => s.DisplayName == displayName);
            if (summary == null)
            {
                throw new DiscoveryException($"Unknown record type: {displayName}.");
            }

            return summary.Name;
        }

        protected IEnumerable<IBusinessObjectFieldDefinition> GetFieldDefinitionItems(string objectName)
        {
            return _cherwellClient.GetFieldDefinitionItems(objectName);
        }

        protected IEnumerable<string> GetFieldValues(string fieldId)
        {
            return _cherwellClient.GetFieldValidValues(fieldId, new Dictionary<string, string>());
        }

        protected IEnumerable<IBusinessObjectSummary> GetObjectSummaries()
        {
            return _cherwellClient.GetObjectSummaries();
        }

        /// <summary>
        /// One parameter per field of the record type; a required field is mandatory only for a new
        /// record.
        /// </summary>
        protected void DesignDynamicParameters(IDesignContext context, string recordType, bool existingRecord)
        {
            foreach (var fieldDef in GetFieldDefinitionItems(GetObjectName(recordType)))
            {
                context.AddParameter(fieldDef.Name)
                    .WithDataType(fieldDef.GetClrType())
                    .IsMandatory(fieldDef.Required == true && !existingRecord);
            }
        }
    }
}
