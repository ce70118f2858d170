using System.Collections.Generic;

namespace VELTARIX.OPEN.Contracts.Datacontracts
{
    /// <summary>
    /// A facet of a search result with its values.
    /// </summary>
    public class FacetDto
    {
        public FacetDto()
        {
            SubFacets = new List<SubFacetDto>();
        }

        public string HeaderName { get; set; }

        public int CountVisible { get; set; }

        public int CountTotal { get; set; }

        public List<SubFacetDto> SubFacets { get; set; }
    }

    /// <summary>
    /// One value of a facet and the number of hits that have it.
    /// </summary>
    public class SubFacetDto
    {
        public string Name { get; set; }

        public int Count { get; set; }
    }
}
