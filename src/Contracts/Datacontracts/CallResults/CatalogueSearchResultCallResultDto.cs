using System.Collections.Generic;

namespace VELTARIX.OPEN.Contracts.Datacontracts.CallResults
{
    /// <summary>
    /// The result of a search: the hits, their total number, the facets and the query time.
    /// </summary>
    public class CatalogueSearchResultCallResultDto<T> : CallResultDto<T> where T : new()
    {
        public CatalogueSearchResultCallResultDto()
        {
            ServiceResult = new T();
            Facets = new List<FacetDto>();
        }

        public int NumberOfSearchResults { get; set; }

        public List<FacetDto> Facets { get; set; }

        public double QueryTimeInMilliseconds { get; set; }
    }
}
