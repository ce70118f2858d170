// Stand-in for the SolrNet client library (no registry here serves it): the options of a query.
using System.Collections.Generic;

namespace SolrNet
{
    /// <summary>
    /// The direction of a sort.
    /// </summary>
    public enum Order
    {
        ASC,
        DESC
    }

    /// <summary>
    /// One field of a sort.
    /// </summary>
    public class SortOrder
    {
        public SortOrder(string fieldName, Order order)
        {
            FieldName = fieldName;
            Order = order;
        }

        public string FieldName { get; }

        public Order Order { get; }
    }

    /// <summary>
    /// A facet over the values of one field, optionally behind local parameters.
    /// </summary>
    public class SolrFacetFieldQuery
    {
        public SolrFacetFieldQuery(string field)
        {
            Field = field;
        }

        public string Field { get; }

        public int? Limit { get; set; }

        public int? MinCount { get; set; }

        public string Prefix { get; set; }

        /// <summary>
        /// True orders the values by count, false by the values themselves.
        /// </summary>
        public bool? Sort { get; set; }
    }
}

namespace SolrNet.Commands.Parameters
{
    /// <summary>
    /// Paging, fields, sorting, filters, facets and highlighting of a query.
    /// </summary>
    public class QueryOptions
    {
        public QueryOptions()
        {
            Fields = new List<string>();
            OrderBy = new List<SortOrder>();
            FilterQueries = new List<ISolrQuery>();
        }

        public int? Start { get; set; }

        public int? Rows { get; set; }

        public ICollection<string> Fields { get; set; }

        public ICollection<SortOrder> OrderBy { get; set; }

        public ICollection<ISolrQuery> FilterQueries { get; set; }

        public FacetParameters Facet { get; set; }

        public HighlightingParameters Highlight { get; set; }
    }

    /// <summary>
    /// The facets a query asks for.
    /// </summary>
    public class FacetParameters
    {
        public FacetParameters()
        {
            Queries = new List<SolrFacetFieldQuery>();
        }

        public ICollection<SolrFacetFieldQuery> Queries { get; set; }
    }

    /// <summary>
    /// Which fields of the hits are highlighted, and how.
    /// </summary>
    public class HighlightingParameters
    {
        public ICollection<string> Fields { get; set; }

        public string BeforeTerm { get; set; }

        public string AfterTerm { get; set; }

        public int? Snippets { get; set; }

        public int? MaxAnalyzedChars { get; set; }

        public int? Fragsize { get; set; }

        public bool? UseFastVectorHighlighter { get; set; }

        public bool? RequireFieldMatch { get; set; }
    }
}
