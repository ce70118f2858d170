namespace VELTARIX.OPEN.Contracts.Datacontracts
{
    /// <summary>
    /// Where the Solr server and its cores are, and how hits are highlighted. A core's URL is the
    /// server address followed by the core name.
    /// </summary>
    public class SolrDetailsDto
    {
        public string SolrServerAddress { get; set; }

        public string SolrSearchCoreName { get; set; }

        public string SolrIndexCoreName { get; set; }

        public string HighlightHtmlPre { get; set; }

        public string HighlightHtmlPost { get; set; }

        public int HighlightSnippetSize { get; set; }
    }
}
