using VELTARIX.OPEN.Contracts.Datacontracts;
using VELTARIX.OPEN.Contracts.Datacontracts.CallResults;
using VELTARIX.OPEN.SearchServices.Repository;
using System.Collections.Generic;

namespace VELTARIX.OPEN.SearchServices.Interfaces
{
    /// <summary>
    /// Represents any solr document.
    /// </summary>
    public interface ISolrDocument
    {
         /// <summary>
        /// The identifier of the solr document.
        /// </summary>
        string Id { get; set; }

    }

    /// <summary>
    /// Exposes operation on repositories of items or collections
    /// </summary>
    public interface ISolrRepository<TSolrObject> where TSolrObject : class, ISolrDocument,new()
    {
       
        /// <summary>
        /// Searches the current repository for the existence of the field and if it find it returns a list of unique values starting with the term specified.
        /// </summary>
        CatalogueSearchResultCallResultDto<List<TSolrObject>> GetAutoCompletionList(string query, int count, string field);

        /// <summary>
        /// Searches the current repository based on the values passed in from the collection of SearchOption.
        /// </summary>
        ///<param name="fullListFacets">contains a list of all facet criteria</param>
        CatalogueSearchResultCallResultDto<List<TSolrObject>> GetSpecified(SearchOptionDto searchOption, List<string> fullListFacets);

        /// <summary>
        ///  Adds an IEnumerable of TEntity, to the index, with indexing to be committed when calling commit
        /// </summary>
         CallResultDto<bool> AddToIndex(IEnumerable<TSolrObject> catalogueDocument);

        /// <summary>
        /// Adds an entity of TEntity, to the index, with indexing to be committed when calling commit
        /// </summary>
        CallResultDto<bool> AddToIndex(TSolrObject catalogueDocument);
         /// <summary>
         /// Removes the given documents from the index.
         /// </summary>
         CallResultDto<bool> DeleteIndex(IEnumerable<TSolrObject> catalogueDocuments);
        CallResultDto<bool> DeleteIndex(TSolrObject catalogueDocument);
        /// <summary>
        /// Takes the full set of documents to put in the index.
        /// </summary>
        CallResultDto<bool> RebuildIndex(IEnumerable<TSolrObject> catalogueDocuments);
        /// <summary>
        /// Merges index segments; this can take a long time on a large index.
        /// </summary>
        CallResultDto<bool> OptimizeIndex();
        /// <summary>
        /// Creates copies of the indexes of the collection on other solr servers
        /// </summary>
        CallResultDto<bool> ReplicateSolrServers();
        /// <summary>
        /// Adds and deletes only show up in searches once this is called.
        /// </summary>
        CallResultDto<bool> CommitChanges();
    }
}
