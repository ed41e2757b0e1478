/*
 * Builds the discovery design for getting Cherwell records: after a record type is chosen, the
 * user picks whether to search by filters or by one record ID, and the designer adds the matching
 * input parameters, one filter per field of the record type, and one output per field. The Search
 * By strings offered here are the ones GetRecordFinalizer compares, so both must change together.
 * Field definitions are fetched once and shared by the filter and output steps.
 */
extern alias library;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using library.Evmeto.Cherwell.Domain;
using library.Evmeto.Cherwell.Library.Data;
using Evmeto.IntegrationModule.Common;
using Evmeto.IntegrationModule.Common.Extensions;
using Evmeto.IntegrationModule.Discovery;
using FilterOperator = Evmeto.IntegrationModule.Discovery.FilterOperator;

namespace Evmeto.Cherwell.Discovery
{
    ///<summary>
    /// Discovery IDesigner for the Get Record Integration Module activity
    ///</summary>
    public class GetRecordDesigner : DiscoveryDesigner
    {
        /// <summary>
        /// Constructor of the Designer class.
        /// </summary>
        public GetRecordDesigner(library::Evmeto.Cherwell.Library.Domain.ICherwellClient cherwellClient)
            : base(cherwellClient) { }

        ///<summary>
        /// Method defines discovery design for Get-CherwellRecord PS command
        /// </summary>
        public override void DesignActivity(IDesignContext context)
        {
            var recordType = DesignRecordType(context);
            // Until a record type is chosen, only its discovery is added and no fields are
            // fetched.
            if (recordType.IsNullOrEmpty()) return;

            var searchBy = DesignSearchBy(context);
            var objectName = GetObjectName(recordType);
            // ToList enumerates the definitions once; the filter and output steps reuse the same
            // list.
            var fieldDefs = GetFieldDefinitionItems(objectName).ToList();

            DesignInputsAndFilters(context, fieldDefs, searchBy);
            DesignOutputs(context, fieldDefs);
        }
        private static string DesignSearchBy(IDesignContext context)
        {
            // A missing Search By property gives null and falls back to Filters, which is also
            // shown as the current value.
            var searchBy = context.Properties.GetValueOrDefault("Search By") ?? "Filters";
            context.AddDiscovery("Search By")
                .WithValue(searchBy)
                .WithValues("Filters", "Record ID");
            return searchBy;
        }
        private void DesignInputsAndFilters(IDesignContext context, IEnumerable<IBusinessObjectFieldDefinition> fields, string searchBy)
        {

            context.AddParameter("Connection")
                .WithDataType(typeof(Hashtable))
                .IsMandatory(true);

            if (searchBy == "Record ID")
            {
                context.AddParameter("Record ID")
                    .IsMandatory(true)
                    .WithDataType(typeof(string))
                    .AllowEmptyString(true);
            }
            else if (searchBy == "Filters")
            {
                var fieldDefs = fields.ToList();
                // Order By choices are field names sorted with the invariant culture, e.g. Status,
                // Owner, CreatedDate become CreatedDate, Owner, Status; the filters below keep the
                // definitions' own order.
                var sortedFields = fieldDefs.Select(f => f.Name).ToList();
                sortedFields.Sort(StringComparer.InvariantCulture);

                context.AddParameter("Limit")
                    .IsMandatory(false)
                    .WithDataType(typeof(int));

                context.AddParameter("Ascending")
                    .WithDataType(typeof(bool));

                context.AddParameter("Order By")
                    .WithDataType(typeof(string))
                    .WithValues(sortedFields);

                foreach (var fieldDef in fieldDefs)
                {
                    // GetFieldValues is called once per field, looked up by FieldId, to supply its
                    // suggested filter values.
                    var values = GetFieldValues(fieldDef.FieldId);
                    context.AddFilter(fieldDef.Name)
                        .WithDisplayName(fieldDef.DisplayName)
                        .WithDataType(fieldDef.GetClrType())
                        .WithOperators(GetOperators(fieldDef))
                        .WithValues(values);
                }
            }
            else
            {
                // Only the two values offered by DesignSearchBy are accepted; any other text,
                // including a different letter case, throws.
                throw new DiscoveryException($"Invalid Search By option specified: {searchBy}.");
            }
        }

        private static void DesignOutputs(IDesignContext context, List<IBusinessObjectFieldDefinition> fields)
        {
            foreach (var fieldDef in fields)
            {
                context.AddOutput(fieldDef.Name)
                    .WithDisplayName(fieldDef.DisplayName)
                    .WithDataType(fieldDef.GetClrType())
                    .WithDescription(fieldDef.Description);
            }

            // Matches CherwellCommand.ToPsObject, which adds RecID and RecordType properties under
            // the same condition, so the design lists the extra outputs the cmdlet writes.
            if (fields.All(f => f.DisplayName != "RecID"))
            {
                context.AddOutput("RecID");
            }
            if (fields.All(f => f.DisplayName != "RecordType"))
            {
                context.AddOutput("RecordType");
            }
        }

        protected override IEnumerable<string> GetDisplayRecordTypes()
        {
            // Every object summary is offered, whereas the New and Set designers list only
            // non-abstract business objects from ModuleConfig.
            return GetObjectSummaries().Select(x => x.DisplayName);
        }

        protected FilterOperator GetOperators(IBusinessObjectFieldDefinition fieldDef)
        {
            var type = fieldDef.Type;
            switch (type)
            {
                // Logical fields get only equal and not-equal; Number gets numeric operators and
                // every other type, including Text, the string set.
                case "Logical":

                    return FilterOperator.EqualTo | FilterOperator.NotEqualTo;

                case "DateTime":

                    // Both flags true gives the date-time operators, exactly one true with the
                    // other false gives numeric ones, and any other combination, such as both
                    // false, falls to date-time.
                    var hasDate = fieldDef.HasDate;
                    if (hasDate == true && fieldDef.HasTime == true)
                    {
                        return BasicFilterOperator.DateTime;
                    }

                    if (hasDate == false && fieldDef.HasTime == true || hasDate == true && fieldDef.HasTime == false)
                    {
                        return BasicFilterOperator.Numeric;
                    }

                    return BasicFilterOperator.DateTime;

                case "Number":

                    return BasicFilterOperator.Numeric;

                default:

                    return BasicFilterOperator.String;
            }
        }
    }
}
