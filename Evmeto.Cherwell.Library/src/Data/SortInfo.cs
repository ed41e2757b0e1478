/*
 * Pairs a field id with a sort direction and converts to the generated sort contract, either
 * explicitly or implicitly.
 */
using IO.Swagger.Model;

namespace Evmeto.Cherwell.Library.Data
{
    public class SortInfo
    {
        public enum SortDirection
        {
            Descending = -1,
            Unsorted = 0,
            Ascending = 1
        }

        /// <summary>
        /// Unlike FilterInfo, this type accepts a null or empty field id.
        /// </summary>
        private readonly string _fieldId;
        private readonly SortDirection _sortDirection;

        public SortInfo(string fieldId, SortDirection sortDirection)
        {
            _fieldId = fieldId;
            _sortDirection = sortDirection;
        }

        public static implicit operator TrebuchetWebApiDataContractsSearchesSortInfo(SortInfo sortInfo)
        {
            return sortInfo.ToCherwellSortInfo();
        }

        public TrebuchetWebApiDataContractsSearchesSortInfo ToCherwellSortInfo()
        {
            // The direction is sent as its numeric enum value, so Descending is -1, Unsorted is 0
            // and Ascending is 1; renumbering the enum changes what is sent.
            return new TrebuchetWebApiDataContractsSearchesSortInfo(_fieldId, (int)_sortDirection);
        }
    }
}
