/*
 * Describes one catalogue record as SolrNet reads and writes it: each SolrField names the index
 * field for its property. SolrFacet marks nine properties as facets, with orders one to nine each
 * used once, plus a sort method and a filter field. The constructor pre-creates several list
 * properties so they can be appended to without a null check.
 */
using System.Collections.Generic;
using VELTARIX.OPEN.Contracts.Datacontracts;
using VELTARIX.OPEN.SearchServices.Interfaces;
using SolrNet.Attributes;

namespace VELTARIX.OPEN.SearchServices.Repository
{
    [System.Serializable()]
    public class CatalogueSearchResult : ISolrDocument
    {
        /// <summary>
        /// Marked as the index's unique key; it also satisfies the Id required by ISolrDocument.
        /// </summary>
        [SolrUniqueKey("Id")]
        public string Id { get; set; }

        [SolrField("Title")] 
        public string Title { get; set; }

        /// <summary>
        /// score is the relevance value Solr returns with query results; it is nullable because it
        /// is absent when no score is requested.
        /// </summary>
        [SolrField("score")]
        public double? Score { get; set; }

        [SolrField("PhysicalDescription")]
        public string PhysicalDescription { get; set; }

        /// <summary>
        /// The only facet sorted alphabetically or by date instead of by count; the value is kept
        /// as a string.
        /// </summary>
        [SolrField("PublicationDate")]          
        [SolrFacet(8, SortMethod.AlphabeticalOrDate, FilterField.PublicationDate)]
        public string PublicationDate { get; set; }

        [SolrField("Authors")]
        [SolrFacet(6, SortMethod.HighestOccurrenceOnTop, FilterField.Authors)]
        public List<string> Authors { get; set; }

        [SolrField("Contributors")]
        public List<string> Contributors { get; set; }

        [SolrFacet(9, SortMethod.HighestOccurrenceOnTop, FilterField.Publisher)]
        [SolrField("Publisher")]
        public string Publisher { get; set; }

        [SolrField("ISBN")]
        public List<string> ISBN { get; set; }

        [SolrField("ISSN")]
        public string ISSN { get; set; }

        [SolrField("NumberOfAvailableItems")]
        public int NumberOfAvailableItems { get; set; }

        [SolrFacet(1, SortMethod.HighestOccurrenceOnTop, FilterField.Availability)]
        [SolrField("IsAvailable")]
        public bool IsAvailable { get; set; }

        [SolrField("IsReservable")]
        public bool IsReservable { get; set; }

        [SolrFacet(2, SortMethod.HighestOccurrenceOnTop, FilterField.Libraries)]
        [SolrField("Locations")]
        public List<string> Locations { get; set; }

        [SolrField("StockItems")]
        public List<string> StockItems { get; set; }

        [SolrField("Notes")]
        public string Notes { get; set; }

        [SolrField("Summary")]
        public string Summary { get; set; }

        [SolrFacet(7, SortMethod.HighestOccurrenceOnTop, FilterField.Subjects)]
        [SolrField("Subjects")]
        public List<string> Subjects { get; set; }

        [SolrFacet(3, SortMethod.HighestOccurrenceOnTop, FilterField.Formats)]
        [SolrField("Formats")]
        public List<string> Formats { get; set; }

        [SolrFacet(5, SortMethod.HighestOccurrenceOnTop, FilterField.Collections)]
        [SolrField("Collections")]
        public List<string> Collections { get; set; }

        [SolrFacet(4, SortMethod.HighestOccurrenceOnTop, FilterField.Languages)]
        [SolrField("Languages")]
        public List<string> Languages { get; set; }

        /// <summary>
        /// The property name differs from the index field name DateReceived, and the value is held
        /// as an int.
        /// </summary>
        [SolrField("DateReceived")]
        public int DateReceivedYyyymmdd { get; set; }

        [SolrField("OtherLinks")]
        public List<string> OtherLinks { get; set; }

        [SolrField("Series")]
        public List<string> Series { get; set; }

        /// <summary>
        /// Has no SolrField, so SolrNet neither stores nor reads it with the document.
        /// </summary>
        public List<string> Highlights { get; set; }

        /// <summary>
        /// ISBN, Locations, Formats and Collections are not created here and stay null until set.
        /// </summary>
        public CatalogueSearchResult()
        {
            Authors = new List<string>();
            Contributors = new List<string>();
            StockItems = new List<string>();
            Subjects = new List<string>();            
            Languages = new List<string>();
            OtherLinks = new List<string>();
            Series = new List<string>();
            Highlights = new List<string>();
        }

    }
}
