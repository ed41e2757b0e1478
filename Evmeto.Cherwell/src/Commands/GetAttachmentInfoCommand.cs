/*
 * Lists the attachments of one Cherwell record and writes them to the pipeline one by one,
 * optionally narrowed by user filters. ProcessRecord fetches the record's attachments first. When
 * Filters are given, Filter parses each one and maps its operator and field name onto an
 * ExpressionBuilder filter. That filter is then applied in memory to the fetched list.
 */
using System.Linq;
using System.Management.Automation;
using ExpressionBuilder.Generics;
using ExpressionBuilder.Interfaces;
using Evmeto.IntegrationModule.Common;
using Evmeto.Cherwell.Library.Domain;
using Evmeto.Cherwell.Library.Data;
using Evmeto.IntegrationModule.Common.Extensions;
using ExpressionBuilder.Operations;
using Evmeto.Cherwell.Library;

namespace Evmeto.Cherwell.Commands
{
    [Cmdlet(VerbsCommon.Get, "CherwellAttachmentInfo")]
    [OutputType(typeof(PSObject))]
    public class GetAttachmentInfoCommand : CherwellCommand
    {
        [Parameter(Mandatory = true)]
        [ValidateNotNullOrEmpty]
        public string RecordType { get; set; }

        [Parameter(Mandatory = true)]
        [ValidateNotNullOrEmpty]
        [Alias("RecID")]
        public string RecordId { get; set; }

        [Parameter(Mandatory = false)]
        [ValidateNotNull]
        public PSObject[] Filters { get; set; }

        protected override void ProcessRecord()
        {
            ValidateLicense();

            var client = new CherwellClient(GetConnectionProperties());
            var attachments = client.GetAttachmentInfo(RecordType, RecordId);

            // The server call is the same either way; filtering happens locally, and only when
            // Filters was supplied.
            var results = Filters != null ? Filter(attachments.ToList()) : attachments;
            // The true argument enumerates the collection, so each attachment goes to the pipeline
            // as its own object.
            WriteObject(results, true);
        }

        private System.Collections.Generic.List<IBusinessObjectAttachment> Filter(
            System.Collections.Generic.List<IBusinessObjectAttachment> attachments)
        {
            var valueConverter = new ValueConverter();
            var filterParser = new FilterDescriptorParser();
            var filter = new Filter<IBusinessObjectAttachment>();

            foreach (PSObject psFilter in Filters)
            {
                var descriptor = filterParser.ParseFilter(psFilter);

                // An operator not handled below leaves the comparison as EqualTo.
                IOperation operation = Operation.EqualTo;
                switch (descriptor.Operator)
                {
                    case FilterOperator.Contains:
                        operation = Operation.Contains;
                        break;
                    case FilterOperator.DoesNotContain:
                        operation = Operation.DoesNotContain;
                        break;
                    case FilterOperator.EqualTo:
                        operation = Operation.EqualTo;
                        break;
                    case FilterOperator.NotEqualTo:
                        operation = Operation.NotEqualTo;
                        break;
                    case FilterOperator.StartsWith:
                        operation = Operation.StartsWith;
                        break;
                    case FilterOperator.EndsWith:
                        operation = Operation.EndsWith;
                        break;
                }

                // Only these four names add a condition, and they must match exactly, including
                // case. A filter on any other field is skipped without error. The filter value is
                // converted to string before it is compared.
                switch (descriptor.Name)
                {
                    case "AttachmentId":
                    case "DisplayText":
                    case "FileName":
                    case "FileType":
                        filter.By<string>(descriptor.Name, operation, valueConverter.Convert<string>(descriptor.Value));
                        break;
                }
            }

            // The built filter serves as the Where predicate over the in-memory list.
            return attachments.Where(filter).ToList();
        }
    }
}
