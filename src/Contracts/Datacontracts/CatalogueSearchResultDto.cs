using System.Collections.Generic;

namespace VELTARIX.OPEN.Contracts.Datacontracts
{
    /// <summary>
    /// One search hit: the record's members with its relevance score and highlighted snippets.
    /// </summary>
    public class CatalogueSearchResultDto : CatalogueToBeIndexedDto
    {
        public CatalogueSearchResultDto()
        {
            Highlights = new List<string>();
        }

        public string Score { get; set; }

        public List<string> Highlights { get; set; }
    }
}
