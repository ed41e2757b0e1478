/*
 * Reads Cherwell records of one type and writes each one as a PSObject shaped by that type's field
 * definitions. The ByRecordId set fetches records one ID at a time. The Default and ByFilter sets
 * both take the search path, which turns user filters into server filters, adds an optional
 * one-field sort and an optional row limit, and sends one request. Both paths load field
 * definitions first, because filter building, sort lookup and the PSObject conversion all use
 * them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Management.Automation;
using Evmeto.Cherwell.Domain;
using Evmeto.Cherwell.Library.Domain;
using Evmeto.Cherwell.Library.Data;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.Cherwell.Library;
using FilterInfo = Evmeto.Cherwell.Library.Data.FilterInfo;

namespace Evmeto.Cherwell.Commands
{
    [Cmdlet(VerbsCommon.Get, "CherwellRecord", DefaultParameterSetName = "Default")]
    [OutputType(typeof(PSObject))]
    public class GetRecordCommand : CherwellCommand
    {
        [Parameter(ParameterSetName = "Default", Mandatory = true)]
        [Parameter(ParameterSetName = "ByFilter", Mandatory = true)]
        [Parameter(ParameterSetName = "ByRecordId", Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public string RecordType { get; set; }

        [Parameter(ParameterSetName = "ByRecordId", Mandatory = true, ValueFromPipelineByPropertyName = true)]
        [ValidateNotNull]
        [Alias("RecID")]
        public string[] RecordId { get; set; }

        [Parameter(ParameterSetName = "ByFilter", Mandatory = false)]
        [ValidateNotNull]
        public PSObject[] Filters { get; set; }

        [Parameter(ParameterSetName = "ByFilter", Mandatory = false)]
        public SwitchParameter Ascending { get; set; }

        [Parameter(ParameterSetName = "ByFilter", Mandatory = false)]
        public string OrderBy { get; set; }

        /// <summary>
        /// Defaults to GetRecordData.MaxLimit. A value of zero or below leaves the request's Limit
        /// unset.
        /// </summary>
        [Parameter(ParameterSetName = "ByFilter", Mandatory = false)]
        public int Limit { get; set; } = GetRecordData.MaxLimit;

        protected override void ProcessRecord()
        {
            ValidateLicense();

            // The Default set takes only RecordType, so it runs the filter path with Filters left
            // null and no sort.
            if (ParameterSetName == "ByRecordId")
            {
                GetRecordById();
            }
            else
            {
                GetRecordByFilter();
            }
        }

        private void GetRecordByFilter()
        {
            var client = new CherwellClient(GetConnectionProperties());
            // Materialized once, because the list is used for filter building, sort lookup and the
            // conversion of every record.
            var fieldDefinitions = client.GetFieldDefinitionItems(RecordType).ToList();
            IList<FilterInfo> filterInfo = CherwellFilterBuilder.BuildCherwellFilters(Filters, fieldDefinitions);

            var request = new GetRecordData { ObjectName = RecordType, Filters = filterInfo };

            if (OrderBy.IsNotNullOrEmpty())
            {
                request.Sorting = CreateSortInfo(fieldDefinitions);
            }

            if (Limit > 0)
            {
                request.Limit = Limit;
            }

            var results = client.GetRecord(request);

            foreach (var record in results)
            {
                PSObject result = ToPsObject(RecordType, record, fieldDefinitions);
                WriteObject(result);
            }
        }

        private List<SortInfo> CreateSortInfo(IEnumerable<IBusinessObjectFieldDefinition> fieldDefinitions)
        {
            // Without -Ascending the sort is descending.
            var sortDirection = Ascending == false ? SortInfo.SortDirection.Descending : SortInfo.SortDirection.Ascending;
            var fieldId = GetFieldId(fieldDefinitions, OrderBy);

            return new List<SortInfo>
            {
                new SortInfo(fieldId, sortDirection)
            };
        }

        private static string GetFieldId(IEnumerable<IBusinessObjectFieldDefinition> fieldDefinitions, string fieldName)
        {
            // A field can be named by its Name or its DisplayName, and the first definition
            // matching either is used. For example, OrderBy 'Status' picks a definition whose
            // DisplayName is 'Status' even if its Name differs.
            string result = fieldDefinitions.FirstOrDefault(f => f.Name == fieldName || f.DisplayName == fieldName)?.FieldId;

            if (result.IsNotNullOrEmpty())
            {
                return result;
            }

            // Thrown when no definition matches or the match has an empty field ID, which stops
            // the command before any record request is sent.
            throw new RuntimeException($"Could not find field ID for field {fieldName}.");
        }

        private void GetRecordById()
        {
            var client = new CherwellClient(GetConnectionProperties());

            // Each ID costs its own record request, and records are written in the order the IDs
            // were given.
            foreach (var id in RecordId)
            {
                var fieldDefinitions = client.GetFieldDefinitionItems(RecordType).ToList();
                var record = client.GetRecord(RecordType, id);

                PSObject psRecord = ToPsObject(RecordType, record, fieldDefinitions);
                WriteObject(psRecord);
            }
        }
    }
}
