namespace VELTARIX.OPEN.Contracts.Datacontracts
{
    /// <summary>
    /// A query; its kind decides how the repository builds the search.
    /// </summary>
    public class QueryDto
    {
        public string QueryString { get; set; }
    }

    /// <summary>
    /// Free text over the searchable fields.
    /// </summary>
    public class QuickQueryDto : QueryDto
    {
    }

    /// <summary>
    /// A caller's query string that finds items similar to one.
    /// </summary>
    public class SimilarItemQueryDto : QueryDto
    {
    }

    /// <summary>
    /// A caller's query string for the items of a saved list.
    /// </summary>
    public class SavedListQueryDto : QueryDto
    {
    }

    /// <summary>
    /// A caller's query string for the items in the cart.
    /// </summary>
    public class MyCartQueryDto : QueryDto
    {
    }

    /// <summary>
    /// Up to three field lines and the restrictions of the advanced search form; "All" leaves a
    /// restriction out.
    /// </summary>
    public class AdvancedQueryDto : QueryDto
    {
        public AdvancedQueryDto()
        {
            AdvancedQuery1 = new AdvancedQueryLineDto();
            AdvancedQuery2 = new AdvancedQueryLineDto();
            AdvancedQuery3 = new AdvancedQueryLineDto();
            AdvancedQueryLocation = "All";
            AdvancedQueryFormat = "All";
            AdvancedQueryCollection = "All";
            AdvancedQueryNewestItems = "All";
            AdvancedQueryPubDateFrom = string.Empty;
            AdvancedQueryPubDateTo = string.Empty;
        }

        public AdvancedQueryLineDto AdvancedQuery1 { get; set; }
        public AdvancedQueryLineDto AdvancedQuery2 { get; set; }
        public AdvancedQueryLineDto AdvancedQuery3 { get; set; }
        public string AdvancedQueryLocation { get; set; }
        public string AdvancedQueryFormat { get; set; }
        public string AdvancedQueryCollection { get; set; }

        /// <summary>
        /// "All" or the name of a NewItemsType.
        /// </summary>
        public string AdvancedQueryNewestItems { get; set; }
        public string AdvancedQueryPubDateFrom { get; set; }
        public string AdvancedQueryPubDateTo { get; set; }
    }

    /// <summary>
    /// One line of the advanced search form.
    /// </summary>
    public class AdvancedQueryLineDto
    {
        public string Query { get; set; }

        public SearchField SearchField { get; set; }

        /// <summary>
        /// AND, OR or NOT: how this line joins the lines before it.
        /// </summary>
        public string SearchOperator { get; set; }
    }
}
