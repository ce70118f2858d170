using System.Collections.Generic;

namespace VELTARIX.OPEN.Contracts.Datacontracts
{
    /// <summary>
    /// A search request: the query, the page, the sort order and the selected facet filters.
    /// </summary>
    public class SearchOptionDto
    {
        public SearchOptionDto()
        {
            SelectedFilters = new List<SelectedFilterDto>();
        }

        public QueryDto Query { get; set; }

        public int StartIndex { get; set; }

        /// <summary>
        /// 0 asks for every hit from the first on.
        /// </summary>
        public int PageSize { get; set; }

        public SortField SortField { get; set; }

        public List<SelectedFilterDto> SelectedFilters { get; set; }
    }

    /// <summary>
    /// A facet value the user selected; values of one field are joined by OR.
    /// </summary>
    public class SelectedFilterDto
    {
        public FilterField FilterField { get; set; }

        public string SelectedValue { get; set; }
    }
}
