/*
 * Holds one catalogue record for indexing, and is the base that search hits extend. The
 * constructor gives every list member an empty list, so a record whose JSON omits a list still has
 * an empty collection rather than null, while the string members stay null and the numbers and
 * flags zero and false until set.
 */
using System.Collections.Generic;

namespace VELTARIX.OPEN.Contracts.Datacontracts
{
    /// <summary>
    /// Catalogue record handed in for indexing.
    /// </summary>
    public class CatalogueToBeIndexedDto
    {
        public CatalogueToBeIndexedDto()
        {
            Authors = new List<string>();
            Contributors = new List<string>();
            ISBN = new List<string>();
            Locations = new List<string>();
            Subjects = new List<string>();
            Formats = new List<string>();
            Collections = new List<string>();
            Languages = new List<string>();
            OtherLinks = new List<string>();
            Series = new List<string>();
            StockItemDtos = new List<StockItemDto>();
        }

        public string Id { get; set; }
        public string Title { get; set; }
        public string PhysicalDescription { get; set; }
        public string PublicationDate { get; set; }
        public List<string> Authors { get; set; }
        public List<string> Contributors { get; set; }
        public string Publisher { get; set; }
        public List<string> ISBN { get; set; }
        public string ISSN { get; set; }
        /// <summary>
        /// Nothing here keeps NumberOfAvailableItems, IsAvailable and IsReservable consistent with
        /// each other or with StockItemDtos; each is set on its own.
        /// </summary>
        public int NumberOfAvailableItems { get; set; }
        public bool IsAvailable { get; set; }
        public bool IsReservable { get; set; }
        public List<string> Locations { get; set; }
        public List<StockItemDto> StockItemDtos { get; set; }
        public string Notes { get; set; }
        public string Summary { get; set; }
        public List<string> Subjects { get; set; }
        public List<string> Formats { get; set; }
        public List<string> Collections { get; set; }
        public List<string> Languages { get; set; }

        /// <summary>
        /// The date received as yyyymmdd digits.
        /// </summary>
        public string DateReceivedYyyymmdd { get; set; }
        public List<string> OtherLinks { get; set; }
        public List<string> Series { get; set; }
    }
}
