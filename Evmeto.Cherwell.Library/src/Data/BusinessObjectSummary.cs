/*
 * Gives a read-only view over a summary contract that rejects null, forwards its identifiers and
 * names, and derives one flag from the contract's group summaries.
 */
using IO.Swagger.Model;
using System;
using System.Linq;

namespace Evmeto.Cherwell.Library.Data
{
    /// <summary>
    /// A read-only wrapper over the summary contract.
    /// </summary>
    public class BusinessObjectSummary: IBusinessObjectSummary
    {
        private readonly TrebuchetWebApiDataContractsBusinessObjectSummary _summary;

        public BusinessObjectSummary(TrebuchetWebApiDataContractsBusinessObjectSummary summary)
        {
            if (summary == null)
            {
                throw new ArgumentNullException(nameof(summary));
            }

            _summary = summary;
        }

        public string BusObId => _summary.BusObId;

        public string DisplayName => _summary.DisplayName;

        public string Name => _summary.Name;

        /// <summary>
        /// True only when GroupSummaries is non-null and has at least one element; a null list
        /// makes the conditional access yield null, which is not equal to true, so the result is
        /// false.
        /// </summary>
        public bool IsGroupLeader => _summary.GroupSummaries?.Any() == true;
    }
}
