/*
 * Describes one catalogue record as a Solr document for SolrNet: each public property is bound to
 * an index field by SolrField or SolrUniqueKey, and nine of them also carry a SolrFacetAttribute
 * holding facet settings. The type is a data holder marked Serializable, with no logic beyond
 * creating lists in the constructor.
 */
using System;
using System.Collections.Generic;
using VELTARIX.OPEN.Contracts.Datacontracts;
using VELTARIX.OPEN.SearchServices.Interfaces;
using SolrNet.Attributes;

namespace VELTARIX.OPEN.SearchServices.Repository
{
    [Serializable]
    public class CatalogueToBeIndexed : ISolrDocument
    {
        /// <summary>
        /// Seven list properties start empty so indexing code can add to them directly; ISBN,
        /// Locations, Formats and Collections stay null until assigned.
        /// </summary>
        public CatalogueToBeIndexed()
        {
            Authors = new List<string>();
            Contributors = new List<string>();
            StockItems = new List<string>();
            Subjects = new List<string>();
            Languages = new List<string>();
            OtherLinks = new List<string>();
            Series = new List<string>();
        }

        /// <summary>
        /// SolrUniqueKey makes Id the document key, so indexing a document with an Id already in
        /// the index replaces the stored one.
        /// </summary>
        [SolrUniqueKey("Id")]
        public string Id { get; set; }

        [SolrField("Title")]
        public string Title { get; set; }

        [SolrField("PhysicalDescription")]
        public string PhysicalDescription { get; set; }

        /// <summary>
        /// SolrFacetAttribute adds a number, a sort method and a filter field on top of the field
        /// mapping; across the nine facet properties the numbers 1 to 9 each appear once, and
        /// ReflectionClass can gather these attributes by type.
        /// </summary>
        [SolrField("PublicationDate")]
        [SolrFacetAttribute(8, SortMethod.AlphabeticalOrDate, FilterField.PublicationDate)]
        public string PublicationDate { get; set; }

        [SolrField("Authors")]
        [SolrFacetAttribute(6, SortMethod.HighestOccurrenceOnTop, FilterField.Author)]
        public List<string> Authors { get; set; }

        [SolrField("Contributors")]
        public List<string> Contributors { get; set; }

        [SolrField("Publisher")]
        [SolrFacetAttribute(9, SortMethod.HighestOccurrenceOnTop, FilterField.Publisher)]
        public string Publisher { get; set; }

        [SolrField("ISBN")]
        public List<string> ISBN { get; set; }

        [SolrField("ISSN")]
        public string ISSN { get; set; }

        [SolrField("NumberOfAvailableItems")]
        public int NumberOfAvailableItems { get; set; }

        [SolrField("IsAvailable")]
        [SolrFacetAttribute(1, SortMethod.HighestOccurrenceOnTop, FilterField.Availability)]
        public bool IsAvailable { get; set; }

        [SolrField("IsReservable")]
        public bool IsReservable { get; set; }

        [SolrFacetAttribute(2, SortMethod.HighestOccurrenceOnTop, FilterField.Location)]
        [SolrField("Locations")]
        public List<string> Locations { get; set; }

        [SolrField("StockItems")]
        public List<string> StockItems { get; set; }

        [SolrField("Notes")]
        public string Notes { get; set; }

        [SolrField("Summary")]
        public string Summary { get; set; }

        [SolrFacetAttribute(7, SortMethod.HighestOccurrenceOnTop, FilterField.Subject)]
        [SolrField("Subjects")]
        public List<string> Subjects { get; set; }

        [SolrFacetAttribute(3, SortMethod.HighestOccurrenceOnTop, FilterField.Format)]
        [SolrField("Formats")]
        public List<string> Formats { get; set; }

        [SolrFacetAttribute(5, SortMethod.HighestOccurrenceOnTop, FilterField.Collection)]
        [SolrField("Collections")]
        public List<string> Collections { get; set; }

        [SolrFacetAttribute(4, SortMethod.HighestOccurrenceOnTop, FilterField.Language)]
        [SolrField("Languages")]
        public List<string> Languages { get; set; }

        /// <summary>
        /// The property and Solr field names differ here, so queries against the index must use
        /// DateReceived rather than the property name.
        /// </summary>
        [SolrField("DateReceived")]
        public int DateReceivedYyyymmdd { get; set; }

        [SolrField("OtherLinks")]
        public List<string> OtherLinks { get; set; }

        [SolrField("SortAuthors")]
        public string SortAuthors { get; set; }

        [SolrField("Series")]
        public List<string> Series { get; set; }
    }
}
