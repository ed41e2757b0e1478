using IO.Swagger.Model;
using System;
using System.Linq;

namespace Evmeto.Cherwell.Library.Data
{
    /// <summary>
    /// A read-only wrapper over the summary contract; the constructor parameter name does not match
    /// the type it takes.
    /// </summary>
    public class BusinessObjectSummary: IBusinessObjectSummary
    {
        private readonly TrebuchetWebApiDataContractsBusinessObjectSummary _summary;

        public BusinessObjectSummary(TrebuchetWebApiDataContractsBusinessObjectSummary fieldDefinition)
        {
            if (fieldDefinition == null)
            {
                throw new ArgumentNullException(nameof(fieldDefinition));
            }

            _summary = fieldDefinition;
        }

        public string BusObId => _summary.BusObId;

        public string DisplayName => _summary.DisplayName;

        public string Name => _summary.Name;

        public bool IsGroupLeader => _summary.GroupSummaries?.Any() == true;
    }
}
