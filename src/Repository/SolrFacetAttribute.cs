/*
 * Attribute that tags a property as a facet with a display order, a sort method and a filter
 * field, from which it derives the facet's name.
 */
using VELTARIX.OPEN.Contracts.Datacontracts;


namespace VELTARIX.OPEN.SearchServices.Repository
{
    public enum SortMethod
    {
        AlphabeticalOrDate,
        HighestOccurrenceOnTop
    }

    public class SolrFacetAttribute : System.Attribute
    {
        public SortMethod SortMethod { get; set; }

        public FilterField FilterField { get; set; }

        public int Order { get; set; }

        public string FacetName
        {
            // Concatenation uses the enum member name, so FilterField.Authors gives FacetAuthors.
            get { return "Facet" + FilterField; }
        }

        public SolrFacetAttribute(int order, SortMethod sortMethod, FilterField filterField)
        {
            Order = order;
            SortMethod = sortMethod;
            FilterField = filterField;

        }

    }
}
