/*
 * Holds the settings for a record query as settable properties: object name, filters, sorting and
 * paging. Page size and limit both start at 1000, and nothing here checks the values against
 * MaxLimit.
 */
using System.Collections.Generic;

namespace Evmeto.Cherwell.Library.Data
{
    public class GetRecordData
    {
        public const int MaxLimit = 1000;
        public const int DefaultPageSize = 1000;

        public string ObjectName { get; set; }

        public IList<FilterInfo> Filters { get; set; }

        public IList<SortInfo> Sorting { get; set; }

        public bool Ascending { get; set; }

        public string OrderBy { get; set; }

        public int PageNumber { get; set; }

        public int PageSize { get; set; } = GetRecordData.DefaultPageSize;

        public int? Limit { get; set; } = GetRecordData.DefaultPageSize;
    }
}
