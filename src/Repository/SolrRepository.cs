/*
 * Wraps SolrNet so that catalogue search, autocomplete and index maintenance against a Solr server
 * all return call-result DTOs instead of throwing. Reads use the search core and writes use the
 * index core. Both core URLs are built once in the constructor, and every operation gets its Solr
 * connection from SolrDatacontextFactory by URL. Search methods build a QueryOptions object in
 * steps (paging, sort, facets, highlighting), turn the caller's query object into an edismax query
 * with boost clauses, run it through ExecuteSearch, and then copy hits, highlights and facet
 * counts into the result. Any exception is caught per public method, logged through log4net and
 * added to the result as a ServiceExceptionDto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using log4net;
using VELTARIX.OPEN.Contracts.Datacontracts;
using VELTARIX.OPEN.Contracts.Datacontracts.CallResults;
using VELTARIX.OPEN.Contracts.Exceptions;
using VELTARIX.OPEN.SearchServices.DataContext;
using VELTARIX.OPEN.SearchServices.Interfaces;
using SolrNet;
using SolrNet.Commands.Parameters;
using SolrNet.DSL;
using SolrNet.Exceptions;

namespace VELTARIX.OPEN.SearchServices.Repository
{
    /// <summary>
    /// Generic over the indexed document type. The new() and ISolrDocument constraints let SolrNet
    /// build result documents, and let highlight matching read each document's Id.
    /// </summary>
    public class SolrRepository<TSolrDocument> : ISolrRepository<TSolrDocument>
        where TSolrDocument : class, ISolrDocument, new()
    {
        private readonly ILog _log;
        /// <summary>
        /// Queries go to this core and writes go to _solrIndexCoreUrl. ReplicateSolrServers is what
        /// copies the index core's data into the search core.
        /// </summary>
        private string _solrSearchCoreUrl;
        private string _solrIndexCoreUrl;
        /// <summary>
        /// Markup placed before and after each highlighted term. It is passed unchanged to Solr's
        /// highlighter in SetHighlightOptions.
        /// </summary>
        private string _highlightHtmlPre;
        private string _highlightHtmlPost;
        /// <summary>
        /// Fragment size handed to the highlighter as Fragsize.
        /// </summary>
        private int _highlightSnippetSize;

        public SolrRepository(ILog log, SolrDetailsDto solrDetailsDto)
        {
            _log = log;

            // Server address and core name are joined with no separator added, so any slash
            // between them must already be part of one of the configured values.
            _solrSearchCoreUrl = solrDetailsDto.SolrServerAddress + solrDetailsDto.SolrSearchCoreName;
            _solrIndexCoreUrl = solrDetailsDto.SolrServerAddress + solrDetailsDto.SolrIndexCoreName;

            _highlightHtmlPre = solrDetailsDto.HighlightHtmlPre;
            _highlightHtmlPost = solrDetailsDto.HighlightHtmlPost;
            _highlightSnippetSize = solrDetailsDto.HighlightSnippetSize;
        }

        #region Search
        /// <summary>
        /// Returns up to count suggestions as facet values of the field named field + "Facet",
        /// among documents where every typed word is a prefix match in field. Rows is 0, so no
        /// documents come back and only the facet list is used.
        /// </summary>
        public CatalogueSearchResultCallResultDto<List<TSolrDocument>> GetAutoCompletionList(string query, int count, string field)
        {
            var callResultDto = new CatalogueSearchResultCallResultDto<List<TSolrDocument>>();

            try
            {
                // A missing query or field is a functional error: it is logged and returned in the
                // DTO, and no exception is thrown.
                if (string.IsNullOrEmpty(query) || string.IsNullOrEmpty(field))
                {
                    HandleFunctionalError(callResultDto, "QueryMustBeSpecified");
                    return callResultDto;
                }

                //No Rows or Start parameters needed for facets query
                var queryOptions = new QueryOptions { Rows = 0, Start = 0 };

                // Lowercases the input, splits it on spaces and escapes each word's Solr special
                // characters. For example "C++ Guide" becomes "c\+\+ guide".
                var queryToExecute = string.Join(" ", query.Trim().ToLower().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(EscapeQueryTerm).ToArray());

                // Joining the words with "* AND " and appending a final "*" turns every word into
                // a required prefix term. For example "harry pot" becomes AllAutoComplete:(harry*
                // AND pot*).
                queryToExecute = string.Format("{0}:({1}*)", field, queryToExecute.Replace(" ", "* AND "));
                var prefix = string.Empty;
                var lastTerm = string.Empty;

                // For this field only the last typed word is used as the facet prefix, and the
                // earlier words are added back to each suggestion's text later. For other fields
                // prefix and lastTerm stay empty, so the facet is not filtered by prefix.
                if (field == "AllAutoComplete")
                {
                    var terms = query.Split(new [] {" "}, StringSplitOptions.RemoveEmptyEntries);

                    var list = terms.ToList();
                    // Drops the last word so that only the already completed words are left. For a
                    // query of only spaces, terms is empty, RemoveAt(-1) throws, and the catch
                    // records the error.
                    list.RemoveAt(list.Count - 1);

                    prefix = string.Join(" ", list);

                    if (!string.IsNullOrEmpty(prefix))
                    {
                        prefix += " ";
                    }

                    // This split uses the original input, so lastTerm and prefix keep the user's
                    // casing and are not escaped, unlike queryToExecute. Example: "Harry Pot"
                    // gives prefix "Harry " and lastTerm "Pot".
                    lastTerm = terms[terms.Length - 1];
                }

                queryOptions.Facet = new FacetParameters();
                // MinCount 1 hides values that have no matching documents, and Limit caps the
                // suggestions at count.
                queryOptions.Facet.Queries.Add(new SolrFacetFieldQuery(field + "Facet") { Limit = count, MinCount = 1, Prefix = lastTerm });

                var serviceResult = SolrDatacontextFactory<TSolrDocument>.GetDataContext(_solrSearchCoreUrl).Query(queryToExecute, queryOptions);

                // prefix is put in front of every returned facet value, so the suggestion "Potter"
                // for "Harry Pot" reads "Harry Potter".
                if (serviceResult.FacetFields != null)
                {
                    SetResultFacetInfo(callResultDto, serviceResult, prefix);
                }
            }
            catch (Exception exception)
            {
                HandleException(callResultDto, exception, true);
            }

            return callResultDto;
        }

        /// <summary>
        /// Fetches documents whose Id equals any of the given ids, in one OR query.
        /// </summary>
        public CatalogueSearchResultCallResultDto<List<TSolrDocument>> GetById(List<string> catalogueIds)
        {

            var callResultDto = new CatalogueSearchResultCallResultDto<List<TSolrDocument>>();

            try
            {
                // Up to 999 documents are returned, and ids past that are not fetched.
                var queryOptions = new QueryOptions
                {
                    Rows = 999,
                    Start = 0
                };

                ExecuteSearch(CreateSolrQuery(catalogueIds), callResultDto, queryOptions);
            }
            catch (Exception exception)
            {
                HandleException(callResultDto, exception, true);
            }

            return callResultDto;
        }

        /// <summary>
        /// Main catalogue search. fullListFacets names the facet headers that should list all of
        /// their values instead of the first five.
        /// </summary>
        public CatalogueSearchResultCallResultDto<List<TSolrDocument>> GetSpecified(SearchOptionDto searchOption, List<string> fullListFacets)
        {
            var callResultDto = new CatalogueSearchResultCallResultDto<List<TSolrDocument>>();

            try
            {
                // Requests every stored field plus the relevance score, which is what the
                // Relevance sort and result consumers read.
                var queryOptions = new QueryOptions {Fields = new[] { "*", "score" }};

                SetPagingOptions(queryOptions, searchOption.StartIndex, searchOption.PageSize);
                SetSortOptions(queryOptions, searchOption.SortField);
                SetFacetOptions(queryOptions, searchOption);
                SetHighlightOptions(queryOptions, searchOption);

                // ExecuteSearch fills the hit list, count and timing. Highlight and facet info
                // must be added after it, because they attach to those hits.
                var serviceResult = ExecuteSearch(CreateSolrQuery(searchOption), callResultDto, queryOptions);

                // A failure in any of these steps leaves a partly filled DTO plus the logged
                // exception.
                SetResultHighlightInfo(callResultDto, serviceResult);
                SetResultFacetInfo(callResultDto, serviceResult, fullListFacets);
            }
            catch (Exception exception)
            {
                HandleException(callResultDto, exception, true);
            }

            return callResultDto;
        }
        #endregion
        #region Index
        /// <summary>
        /// Adds a batch of documents to the index core without committing. CommitChanges, or a call
        /// like RebuildIndex that commits, has to follow.
        /// </summary>
        public CallResultDto<bool> AddToIndex(IEnumerable<TSolrDocument> solrObject)
        {
            var callResultDto = new CallResultDto<bool>();

            try
            {
                var solr = SolrDatacontextFactory<TSolrDocument>.GetDataContext(_solrIndexCoreUrl);

                // A nonzero Solr status ends the call with ServiceResult left false and an error
                // recorded by IsTransactionValid.
                if(!IsTransactionValid(solr.AddRange(solrObject), callResultDto))
                {
                    return callResultDto;
                }

                // ServiceResult becomes true only when Solr accepted the request. It stays false
                // on every error path.
                callResultDto.ServiceResult = true;
            }
            catch (Exception exception)
            {
                HandleException(callResultDto, exception, true);
            }

            return callResultDto;
        }

        /// <summary>
        /// Single-document form of AddToIndex. It does not commit either.
        /// </summary>
        public CallResultDto<bool> AddToIndex(TSolrDocument solrDocument)
        {
            var callResultDto = new CallResultDto<bool>();

            try
            {
                var solr = SolrDatacontextFactory<TSolrDocument>.GetDataContext(_solrIndexCoreUrl);

                if(!IsTransactionValid(solr.Add(solrDocument), callResultDto))
                {
                    return callResultDto;
                }

                callResultDto.ServiceResult = true;
            }
            catch (Exception exception)
            {
                HandleException(callResultDto, exception, true);
            }

            return callResultDto;
        }

        /// <summary>
        /// Deletes every document in the index core by matching all documents. No commit is issued
        /// here.
        /// </summary>
        public CallResultDto<bool> DeleteIndex()
        {
            var callResultDto = new CallResultDto<bool>();

            try
            {
                var solr = SolrDatacontextFactory<TSolrDocument>.GetDataContext(_solrIndexCoreUrl);
                // "*:*" matches every document in the core.
                SolrQuery query = new SolrQuery("*:*");

                if (!IsTransactionValid(solr.Delete(query), callResultDto))
                {
                    return callResultDto;
                }

                callResultDto.ServiceResult = true;
            }
            catch (Exception exception)
            {
                HandleException(callResultDto, exception, true);
            }

            return callResultDto;
        }

        /// <summary>
        /// Deletes the given documents from the index core. No commit is issued.
        /// </summary>
        public CallResultDto<bool> DeleteIndex(IEnumerable<TSolrDocument> solrObjects)
        {
            var callResultDto = new CallResultDto<bool>();

            try
            {
                var solr = SolrDatacontextFactory<TSolrDocument>.GetDataContext(_solrIndexCoreUrl);

                if (!IsTransactionValid(solr.Delete(solrObjects), callResultDto))
                {
                    return callResultDto;
                }

                callResultDto.ServiceResult = true;
            }
            catch (Exception exception)
            {
                HandleException(callResultDto, exception, true);
            }

            return callResultDto;
        }

        /// <summary>
        /// Deletes one document from the index core. No commit is issued.
        /// </summary>
        public CallResultDto<bool> DeleteIndex(TSolrDocument solrDocument)
        {
            var callResultDto = new CallResultDto<bool>();

            try
            {
                var solr = SolrDatacontextFactory<TSolrDocument>.GetDataContext(_solrIndexCoreUrl);

                if(!IsTransactionValid(solr.Delete(solrDocument), callResultDto))
                {
                    return callResultDto;
                }

                callResultDto.ServiceResult = true;
            }
            catch (Exception exception)
            {
                HandleException(callResultDto, exception, true);
            }

            return callResultDto;
        }

        /// <summary>
        /// Deletes the document with this id from the index core. No commit is issued.
        /// </summary>
        public CallResultDto<bool> DeleteIndex(string id)
        {
            var callResultDto = new CallResultDto<bool>();

            try
            {
                var solr = SolrDatacontextFactory<TSolrDocument>.GetDataContext(_solrIndexCoreUrl);

                if(!IsTransactionValid(solr.Delete(id), callResultDto))
                {
                    return callResultDto;
                }

                callResultDto.ServiceResult = true;
            }
            catch (Exception exception)
            {
                HandleException(callResultDto, exception, true);
            }

            return callResultDto;
        }

        /// <summary>
        /// Replaces the given documents in the index core by deleting them, adding them again and
        /// committing. If any step returns a nonzero status, the later steps are skipped.
        /// </summary>
        public CallResultDto<bool> RebuildIndex(IEnumerable<TSolrDocument> solrObjects)
        {
            var callResultDto = new CallResultDto<bool>();

            try
            {
                var solr = SolrDatacontextFactory<TSolrDocument>.GetDataContext(_solrIndexCoreUrl);

                // solrObjects is enumerated by both Delete and AddRange, so a lazily produced
                // sequence is evaluated twice.
                if (!IsTransactionValid(solr.Delete(solrObjects), callResultDto))
                {
                    return callResultDto;
                }

                if (!IsTransactionValid(solr.AddRange(solrObjects), callResultDto))
                {
                    return callResultDto;
                }

                // Only this commit makes the delete and the add take effect together. If it fails,
                // both changes stay uncommitted.
                if (!IsTransactionValid(solr.Commit(),callResultDto))
                {
                    return callResultDto;
                }

                callResultDto.ServiceResult = true;
            }
            catch (Exception exception)
            {
                HandleException(callResultDto, exception, true);
            }

            return callResultDto;
        }
        #endregion

        #region Solr functions

        /// <summary>
        /// Sends a RELOAD command for the search core through Solr's core admin API.
        /// </summary>
        public CallResultDto<bool> RestartSolrService()
        {
            var callResultDto = new CallResultDto<bool>();

            try
            {
                // The core name is taken as the text after the last "/" in the search core URL. If
                // the URL ends with "/", the name is empty and the Replace call below throws,
                // which the catch records.
                var splitArray = _solrSearchCoreUrl.Split(new[] { "/" }, StringSplitOptions.None);
                var coreName = splitArray[splitArray.Count() - 1];
                // Removes the core name to get the server base URL. Replace removes every
                // occurrence of the name, not only the final one.
                var solrUrl = _solrSearchCoreUrl.Replace(coreName, "");

                // Solr's CoreAdmin RELOAD action reloads the named core's configuration without
                // stopping the server.
                var url = String.Format("{0}/admin/cores?action=RELOAD&core={1}", solrUrl, coreName);

                var request = WebRequest.Create(url);
                request.Method = "POST";

                // GetResponse throws a WebException for error statuses such as 404 or 500, and
                // those are handled by the catch below. The else branch only sees other non-OK
                // statuses that do not throw.
                using var response = (HttpWebResponse)request.GetResponse();

                // Only HTTP 200 counts as success. Any other status leaves ServiceResult false and
                // records the status description.
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    callResultDto.ServiceResult = true;
                }
                else
                {
                    callResultDto.AddException(new ServiceExceptionDto("Solr admin restart returned: " + response.StatusDescription));
                    HandleFunctionalError(callResultDto, "Solr admin restart returned: " + response.StatusDescription);
                }
            }
            catch (Exception exception)
            {
                HandleException(callResultDto, exception, true);
            }

            return callResultDto;
        }

        /// <summary>
        /// Uses Solr's replication handler to tell the search core to pull the index from the index
        /// core. This is how writes made on the index core reach searches.
        /// </summary>
        public CallResultDto<bool> ReplicateSolrServers()
        {
            var callResultDto = new CallResultDto<bool>();

            try
            {
                // fetchindex on the search core's /replication endpoint, with masterUrl pointing
                // at the index core's /replication endpoint, makes the search core the copy that
                // pulls data.
                var url =string.Format("{0}/replication?command=fetchindex&masterUrl={1}/replication", _solrSearchCoreUrl, _solrIndexCoreUrl);

                var request = WebRequest.Create(url);
                request.Method = "POST";

                using var response = (HttpWebResponse)request.GetResponse();

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    callResultDto.ServiceResult = true;
                }
                else
                {
                    callResultDto.AddException(new ServiceExceptionDto("Solr admin update returned: " + response.StatusDescription));
                    HandleFunctionalError(callResultDto, "Solr admin update returned: " + response.StatusDescription);
                }
            }
            catch (Exception exception)
            {
                HandleException(callResultDto, exception, true);
            }

            return callResultDto;
        }

        /// <summary>
        /// Asks Solr to optimize, that is to merge the segments of, the index core.
        /// </summary>
        public CallResultDto<bool> OptimizeIndex()
        {
            var callResultDto = new CallResultDto<bool>();

            try
            {
                var solr = SolrDatacontextFactory<TSolrDocument>.GetDataContext(_solrIndexCoreUrl);

                if (!IsTransactionValid(solr.Optimize(), callResultDto))
                {
                    return callResultDto;
                }

                callResultDto.ServiceResult = true;

            }
            catch (Exception exception)
            {
                HandleException(callResultDto, exception, true);
            }

            return callResultDto;
        }

        /// <summary>
        /// Commits pending adds and deletes on the index core. The AddToIndex and DeleteIndex
        /// methods need this call before their changes are committed.
        /// </summary>
        public CallResultDto<bool> CommitChanges()
        {
            var callResultDto = new CallResultDto<bool>();

            try
            {
                var solr = SolrDatacontextFactory<TSolrDocument>.GetDataContext(_solrIndexCoreUrl);

                if (!IsTransactionValid(solr.Commit(), callResultDto))
                {
                    return callResultDto;
                }

                callResultDto.ServiceResult = true;
            }
            catch (Exception exception)
            {
                HandleException(callResultDto, exception, true);
            }

            return callResultDto;
        }

        #endregion

        #region Private
        #region Query Builders
        /// <summary>
        /// Turns the caller's query object into a Solr query with edismax local params in front,
        /// such as {!type=edismax qf=... bq=...} followed by the query text. Quick, advanced and
        /// list-style queries take different branches, and another query type yields an empty query
        /// with no params.
        /// </summary>
        private ISolrQuery CreateSolrQuery(SearchOptionDto searchOption)
        {
            var booleanQuery = new List<string>();
            var extraSearchFields = new List<string>();

            var dictionary = new Dictionary<string, string>();

            var query = string.Empty;

            // A quick query is sent unchanged as the main query. Its words are only reworked for
            // the boost clauses, which push up matches in title and subject fields.
            if (searchOption.Query is QuickQueryDto)
            {
                var queryWithoutMinus = GetSearchTermsWithoutMinus(searchOption.Query.QueryString);
                var queryAnd = GetSearchTermsWithAnd(searchOption.Query.QueryString);

                query = searchOption.Query.QueryString;

                // With only NOT terms, queryAnd is empty and the all-fields synonym boost is left
                // out. The other boosts are always added.
                if (!string.IsNullOrEmpty(queryAnd.Trim()))
                {
                    booleanQuery.Add(
                        "BoostAllFieldsStemmedSynonyms:(" + queryAnd + ")^1000000");
                }
                // Boost weights fall from 1000000 down to 10. A match on all words across stemmed
                // synonym fields ranks highest, then exact title, then synonyms and subjects, then
                // any field.
                booleanQuery.Add("BoostTitle:(" + queryWithoutMinus + ")^100000");
                booleanQuery.Add("BoostTitleStemmedSynonyms:(" + queryWithoutMinus + ")^10000");
                booleanQuery.Add("BoostSubjects:(" + queryWithoutMinus + ")^10000");
                booleanQuery.Add("BoostSubjectsStemmedSynonyms:(" + queryWithoutMinus + ")^100");
                booleanQuery.Add("BoostAllFields:(" + queryWithoutMinus + ")^10");

                // No extra search fields are added for quick queries, so qf and pf keep the
                // default field list.
                dictionary = CreateParamDictionary(booleanQuery);
            }
            
            // An advanced query joins up to three field/term rows, with their operators, plus
            // optional location, format, collection and date filters into one field-qualified
            // query string. Keys in dismaxqueries are either a bare field name or "OPERATOR
            // Field", and each entry becomes "Key:(Value)".
            if (searchOption.Query is AdvancedQueryDto)
            {
                DisMaxParamsDictionary dismaxqueries = new DisMaxParamsDictionary();

                if (!String.IsNullOrEmpty(((AdvancedQueryDto)searchOption.Query).AdvancedQuery1.Query))
                {
                    // Row 1 has no operator, so its key is just the field name, for example
                    // "Title".
                    dismaxqueries.Add(((AdvancedQueryDto)searchOption.Query).AdvancedQuery1.SearchField.ToString(), ((AdvancedQueryDto)searchOption.Query).AdvancedQuery1.Query);
                }
                if (!String.IsNullOrEmpty(((AdvancedQueryDto)searchOption.Query).AdvancedQuery2.Query))
                {
                    // When row 2 searches the same field as row 1, its term is merged into that
                    // entry with its operator. For example Title "cats" plus AND Title "dogs"
                    // becomes Title:(cats AND dogs).
                    if (dismaxqueries.ContainsKey(((AdvancedQueryDto)searchOption.Query).AdvancedQuery2.SearchField.ToString()))
                    {
                        string currentsearchfielddata = dismaxqueries.First(x => x.Key == ((AdvancedQueryDto)searchOption.Query).AdvancedQuery2.SearchField.ToString())
                            .Value;
                        dismaxqueries.Remove(((AdvancedQueryDto)searchOption.Query).AdvancedQuery2.SearchField.ToString());
                        dismaxqueries.Add(((AdvancedQueryDto)searchOption.Query).AdvancedQuery2.SearchField.ToString(),
                            currentsearchfielddata + " " + ((AdvancedQueryDto)searchOption.Query).AdvancedQuery2.SearchOperator + " " +
                            ((AdvancedQueryDto)searchOption.Query).AdvancedQuery2.Query);
                    }
                    else
                    {
                        // A different field is stored under the key "operator field", for example
                        // "AND Authors". The operator then shows up in front of the field when the
                        // query string is built.
                        dismaxqueries.Add(((AdvancedQueryDto)searchOption.Query).AdvancedQuery2.SearchOperator + " " +
                            ((AdvancedQueryDto)searchOption.Query).AdvancedQuery2.SearchField, ((AdvancedQueryDto)searchOption.Query).AdvancedQuery2.Query);
                    }

                }
                if (!String.IsNullOrEmpty(((AdvancedQueryDto)searchOption.Query).AdvancedQuery3.Query))
                {
                    if (dismaxqueries.ContainsKey(((AdvancedQueryDto)searchOption.Query).AdvancedQuery3.SearchField.ToString()))
                    {
                        string currentsearchfielddata = dismaxqueries.First(x => x.Key == ((AdvancedQueryDto)searchOption.Query).AdvancedQuery3.SearchField.ToString())
                            .Value;
                        dismaxqueries.Remove(((AdvancedQueryDto)searchOption.Query).AdvancedQuery3.SearchField.ToString());
                        dismaxqueries.Add(((AdvancedQueryDto)searchOption.Query).AdvancedQuery3.SearchField.ToString(),
                            currentsearchfielddata + " " + ((AdvancedQueryDto)searchOption.Query).AdvancedQuery3.SearchOperator + " " +
                            ((AdvancedQueryDto)searchOption.Query).AdvancedQuery3.Query);
                    }
                    else if (dismaxqueries.ContainsKey(((AdvancedQueryDto)searchOption.Query).AdvancedQuery3.SearchOperator + " " + ((AdvancedQueryDto)searchOption.Query).AdvancedQuery3.SearchField))
                    {
                        // When row 3 repeats row 2's operator and field, the term is appended with
                        // " AND " if the operator is AND and with " OR " for any other operator.
                        dismaxqueries[((AdvancedQueryDto)searchOption.Query).AdvancedQuery3.SearchOperator + " " + ((AdvancedQueryDto)searchOption.Query).AdvancedQuery3.SearchField] +=
                            (((AdvancedQueryDto)searchOption.Query).AdvancedQuery3.SearchOperator == "AND" ? " AND " : " OR ") + ((AdvancedQueryDto)searchOption.Query).AdvancedQuery3.Query;
                    }
                    else
                    {
                        dismaxqueries.Add(((AdvancedQueryDto)searchOption.Query).AdvancedQuery3.SearchOperator + " " +
                            ((AdvancedQueryDto)searchOption.Query).AdvancedQuery3.SearchField, ((AdvancedQueryDto)searchOption.Query).AdvancedQuery3.Query);
                    }
                }
                // "All" and an empty value both mean no filter. Otherwise the value is matched as
                // a quoted phrase, and the field is added to qf and pf through extraSearchFields.
                if (((AdvancedQueryDto)searchOption.Query).AdvancedQueryLocation != "All" && !String.IsNullOrEmpty(((AdvancedQueryDto)searchOption.Query).AdvancedQueryLocation))
                {
                    // Add throws on a duplicate key. Because each fixed filter key is added at
                    // most once per call, this only fails if a row already produced the same key,
                    // and the catch in GetSpecified records that.
                    dismaxqueries.Add("AND Locations", "\"" + ((AdvancedQueryDto)searchOption.Query).AdvancedQueryLocation + "\"");
                    extraSearchFields.Add("Locations");
                }
                if (((AdvancedQueryDto)searchOption.Query).AdvancedQueryFormat != "All" && !String.IsNullOrEmpty(((AdvancedQueryDto)searchOption.Query).AdvancedQueryFormat))
                {
                    dismaxqueries.Add("AND Formats", "\"" + ((AdvancedQueryDto)searchOption.Query).AdvancedQueryFormat + "\"");
                    extraSearchFields.Add("Formats");
                }
                if (((AdvancedQueryDto)searchOption.Query).AdvancedQueryCollection != "All" && !String.IsNullOrEmpty(((AdvancedQueryDto)searchOption.Query).AdvancedQueryCollection))
                {
                    dismaxqueries.Add("AND Collections", "\"" + ((AdvancedQueryDto)searchOption.Query).AdvancedQueryCollection + "\"");
                    extraSearchFields.Add("Collections");
                }
                // Builds a DateReceived range that ends today. A value that matches none of the
                // four periods leaves the start at DateTime.MinValue, which gives the range
                // [00010101 TO today].
                if (((AdvancedQueryDto)searchOption.Query).AdvancedQueryNewestItems != "All" && !String.IsNullOrEmpty(((AdvancedQueryDto)searchOption.Query).AdvancedQueryNewestItems))
                {
                    // Example: Last7Days run on 15 March of a year gives a start of 8 March, so
                    // the range is written as yyyyMMdd strings, like [yyyy0308 TO yyyy0315].
                    DateTime myFromDate = DateTime.MinValue;
                    DateTime myToDate = DateTime.Now;
                    if (((AdvancedQueryDto)searchOption.Query).AdvancedQueryNewestItems == NewItemsType.Last7Days.ToString())
                    {
                        myFromDate = myToDate.AddDays(-7);
                    }
                    if (((AdvancedQueryDto)searchOption.Query).AdvancedQueryNewestItems == NewItemsType.Last14Days.ToString())
                    {
                        myFromDate = myToDate.AddDays(-14);
                    }
                    if (((AdvancedQueryDto)searchOption.Query).AdvancedQueryNewestItems == NewItemsType.LastMonth.ToString())
                    {
                        myFromDate = myToDate.AddMonths(-1);
                    }
                    if (((AdvancedQueryDto)searchOption.Query).AdvancedQueryNewestItems == NewItemsType.Last3Months.ToString())
                    {
                        myFromDate = myToDate.AddMonths(-3);
                    }
                    // Dates are formatted as yyyyMMdd with no separators, so DateReceived must be
                    // indexed in that form for the range to match.
                    string from = myFromDate.ToString("yyyy") + myFromDate.ToString("MM") + myFromDate.ToString("dd");
                    string to = myToDate.ToString("yyyy") + myToDate.ToString("MM") + myToDate.ToString("dd");

                    dismaxqueries.Add("AND DateReceived", "[" + from + " TO " + to + "]");
                    extraSearchFields.Add("DateReceived");
                }
                // With only a "to" date given, the range is [to TO to], so only that single value
                // matches and not everything up to it.
                if (((AdvancedQueryDto)searchOption.Query).AdvancedQueryPubDateFrom == string.Empty && ((AdvancedQueryDto)searchOption.Query).AdvancedQueryPubDateTo != string.Empty)
                {
                    dismaxqueries.Add("AND PublicationDate", "[" + ((AdvancedQueryDto)searchOption.Query).AdvancedQueryPubDateTo + " TO " + ((AdvancedQueryDto)searchOption.Query).AdvancedQueryPubDateTo + "]");
                    extraSearchFields.Add("PublicationDate");
                }
                // With only a "from" date the same single-value range [from TO from] is used.
                if (((AdvancedQueryDto) searchOption.Query).AdvancedQueryPubDateFrom != string.Empty && ((AdvancedQueryDto)searchOption.Query).AdvancedQueryPubDateTo == string.Empty)
                {
                    dismaxqueries.Add("AND PublicationDate", "[" + ((AdvancedQueryDto) searchOption.Query).AdvancedQueryPubDateFrom + " TO " + ((AdvancedQueryDto) searchOption.Query).AdvancedQueryPubDateFrom + "]");
                    extraSearchFields.Add("PublicationDate");
                }
                // These checks compare against string.Empty, not null. A null date counts as
                // present, so a null paired with a set date falls into this branch.
                if (((AdvancedQueryDto)searchOption.Query).AdvancedQueryPubDateFrom != string.Empty && ((AdvancedQueryDto)searchOption.Query).AdvancedQueryPubDateTo != string.Empty)
                {
                    dismaxqueries.Add("AND PublicationDate", "[" + ((AdvancedQueryDto)searchOption.Query).AdvancedQueryPubDateFrom + " TO " + ((AdvancedQueryDto)searchOption.Query).AdvancedQueryPubDateTo + "]");
                    extraSearchFields.Add("PublicationDate");
                }
                List<string> titleSearchTerms = new List<string>();
                List<string> subjectSearchTerms = new List<string>();
                // Builds the query text in dictionary order, so entries keyed "AND Field" or "OR
                // Field" carry their operator into the string. Bare title and subject terms are
                // also collected for the boost clauses below.
                foreach (var dismaxquery in dismaxqueries)
                {
                    query += " " + dismaxquery.Key + ":(" + dismaxquery.Value + ")";
                    if (dismaxquery.Key == SearchField.Title.ToString())
                    {
                        titleSearchTerms.Add(dismaxquery.Value);
                    }
                    if (dismaxquery.Key == SearchField.Subjects.ToString())
                    {
                        subjectSearchTerms.Add(dismaxquery.Value);
                    }
                }
                // A leading operator appears when row 1 is empty and the first entry has an "AND
                // ..." key. Example: " AND Authors:(smith)" is trimmed and cut down to "
                // Authors:(smith)".
                if (query.Trim().StartsWith("AND"))
                {
                    //need to snip 'AND ' from begining
                    query = query.Trim().Substring(3);
                }
                // Same trim for an "OR ..." first entry, which removes the two characters of "OR".
                if (query.Trim().StartsWith("OR"))
                {
                    //need to snip off OR too 
                    query = query.Trim().Substring(2);
                }

                //build extra field boost up
                if (titleSearchTerms.Count > 0)
                {
                    // Only terms from the bare "Title" key are boosted, meaning row 1 or rows
                    // merged into it. A Title row stored under "AND Title" gets no title boost.
                    booleanQuery.Add("BoostTitle:(" + GetSearchTermsWithoutMinus(string.Join(" ", titleSearchTerms)) +
                                     ")^100000");
                }
                if (titleSearchTerms.Count > 0)
                {
                    booleanQuery.Add("BoostTitleStemmedSynonyms:(" +
                                     GetSearchTermsWithoutMinus(string.Join(" ", titleSearchTerms)) + ")^10000");
                }
                // Subject boosts follow the same rule as title boosts. NOT-marked words and
                // hyphenated words are removed first by GetSearchTermsWithoutMinus.
                if (subjectSearchTerms.Count > 0) booleanQuery.Add("BoostSubjects:(" + GetSearchTermsWithoutMinus(string.Join(" ", subjectSearchTerms)) + ")^10000");
                if (subjectSearchTerms.Count > 0) booleanQuery.Add("BoostSubjectsStemmedSynonyms:(" + GetSearchTermsWithoutMinus(string.Join(" ", subjectSearchTerms)) + ")^100");

                // Passing extraSearchFields, even when it is empty, adds the filtered fields to qf
                // and pf for advanced queries.
                dictionary = CreateParamDictionary(booleanQuery, extraSearchFields);
            }

            // Similar-item, saved-list and cart queries send their prepared query string as it is.
            // booleanQuery is still empty here, so no bq is added.
            if (searchOption.Query is SimilarItemQueryDto || searchOption.Query is SavedListQueryDto || searchOption.Query is MyCartQueryDto)
            {
                query = searchOption.Query.QueryString;
                dictionary = CreateParamDictionary(booleanQuery);
            } 

            // SolrNet writes the local params in front of the query text, which makes Solr parse
            // it with edismax using these settings.
            return new LocalParams(dictionary) + new SolrQuery(query);
        }

        /// <summary>
        /// Uppercases the query and rewrites boolean words: "AND " becomes "+", "NOT " becomes "-",
        /// and "OR " is removed. It then keeps only words with no "-". Example: "cats and not dogs"
        /// becomes "CATS +-DOGS", which leaves "CATS".
        /// </summary>
        private string GetSearchTermsWithoutMinus(string query)
        {
            // The \b anchors make the rewrite skip a word that only ends in AND or OR, but a word
            // that itself ends in "and " followed by a space still matches only at a word
            // boundary. Uppercasing first lets lowercase operators typed by users be recognised.
            var tmpQry = Regex.Replace(Regex.Replace(Regex.Replace(query.ToUpper(), @"\bAND ", "+"), @"\bNOT ", "-"), @"\bOR ", "");
            var queryTerms = tmpQry.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries).ToList();

            // Any word containing "-" is dropped, both NOT terms and hyphenated words such as
            // "X-RAY".
            return string.Join(" ", queryTerms.Where(s => !s.Contains("-")).ToList());
        }

        /// <summary>
        /// Rewrites the query so that every kept word is required. Plain words get "+", words that
        /// already start with "+" are kept, and words starting with "-" are dropped. Example: "cats
        /// or dogs not birds" becomes "+CATS +DOGS".
        /// </summary>
        private string GetSearchTermsWithAnd(string query)
        {
            var newqry = new List<string>();
            var tmpQry = Regex.Replace(Regex.Replace(Regex.Replace(query.ToUpper(), @"\bAND ", "+"), @"\bNOT ", "-"), @"\bOR ", "");
            var queryTerms = tmpQry.Split(new string[] { " " }, StringSplitOptions.RemoveEmptyEntries).ToList();
            foreach (var queryTerm in queryTerms)
            {
                // After the operator rewrite, a word starts with "+" if it followed AND and with
                // "-" if it followed NOT.
                if (!queryTerm.StartsWith("+") && !queryTerm.StartsWith("-"))
                {
                    newqry.Add("+" + queryTerm);
                }
                else if (queryTerm.StartsWith("+"))
                {
                    newqry.Add(queryTerm);
                }
            }

            // The final filter also drops words with an inner "-", for example "+X-RAY".
            return string.Join(" ", newqry.Where(s => !s.Contains("-")).ToList());
        }

        /// <summary>
        /// Builds the edismax local params. They are shared by every query type, and only the extra
        /// fields and boost queries change from call to call.
        /// </summary>
        private Dictionary<string, string> CreateParamDictionary(List<string> boostQuery, List<string> extraSearchFields = null)
        {
            var searchFieldDictionary = new Dictionary<string, string>();
            // mm 0% means no minimum number of optional clauses has to match. tie 1.0 adds the
            // scores of all matching fields instead of taking only the best field.
            searchFieldDictionary.Add("type", "edismax");
            searchFieldDictionary.Add("mm", "0%");
            searchFieldDictionary.Add("tie", "1.0"); //As described in DisMax search documentation
            // Extra fields are appended to both qf and pf without a weight, so they get Solr's
            // default weight of 1.
            if (extraSearchFields != null)
            {
                searchFieldDictionary.Add("qf", "Title Subjects Series Notes Summary Authors Contributors ISBN " + string.Join(" ", extraSearchFields));
                searchFieldDictionary.Add("pf", "Title^10000000 Subjects^1000000 Series^10000 Notes^1000 Summary^1000 Authors^1000 Contributors^1000 " + string.Join(" ", extraSearchFields));
            }
            else
            {
                searchFieldDictionary.Add("qf", "Title Subjects Series Notes Summary Authors Contributors ISBN");
                searchFieldDictionary.Add("pf", "Title^10000000 Subjects^1000000 Series^10000 Notes^1000 Summary^1000 Authors^1000 Contributors^1000");
            }
            // bq is left out when there are no boost clauses, as for list-style queries, and Solr
            // then applies no extra boost.
            if (boostQuery != null && boostQuery.Count > 0) searchFieldDictionary.Add("bq", string.Join(" ", boostQuery));
            return searchFieldDictionary;
        }

        /// <summary>
        /// Joins one Id:value clause per id with OR, so a document is returned if it matches any
        /// id.
        /// </summary>
        private ISolrQuery CreateSolrQuery(List<string> catalogueIds)
        {
            var criteria = new List<ISolrQuery>();

            foreach (var catalogueId in catalogueIds)
            {
                criteria.Add(Query.Field("Id").Is(catalogueId));
            }

            return new SolrMultipleCriteriaQuery(criteria, "OR");
        }

        /// <summary>
        /// Puts a backslash in front of each Lucene/Solr query-syntax character so a typed word is
        /// matched literally. Example: "a/b?" becomes "a\/b\?". Spaces are not escaped, which is
        /// why the caller splits on them first.
        /// </summary>
        private static string EscapeQueryTerm(string term)
        {
            var builder = new StringBuilder();
            foreach (var c in term)
            {
                // The backslash itself is in the set, so an existing backslash in the input is
                // doubled.
                if ("\\+-!():^[]\"{}~*?|&/".IndexOf(c) >= 0)
                {
                    builder.Append('\\');
                }
                builder.Append(c);
            }
            return builder.ToString();
        }
        #endregion

        #region Query Helpers

        /// <summary>
        /// A page size of 0 means no paging. The search then returns up to 999 rows from the start
        /// and ignores startIndex.
        /// </summary>
        private void SetPagingOptions(QueryOptions queryOptions, int startIndex, int pageSize)
        {
            if (pageSize == 0)
            {
                pageSize = 999;
                startIndex = 0;
            }

            queryOptions.Rows = pageSize;
            queryOptions.Start = startIndex;
        }

        /// <summary>
        /// Maps the sort choice to one Solr sort field and direction. A value not handled here adds
        /// no sort, and Solr then uses its default order.
        /// </summary>
        private void SetSortOptions(QueryOptions queryOptions, SortField sortField)
        {
            if (sortField == SortField.Relevance)
            {
                queryOptions.OrderBy.Add(new SortOrder("score", Order.DESC));
            }
            if (sortField == SortField.Availability)
            {
                queryOptions.OrderBy.Add(new SortOrder("SortAvailability", Order.ASC));
            }
            if (sortField == SortField.AvailabilityReverse)
            {
                queryOptions.OrderBy.Add(new SortOrder("SortAvailability", Order.DESC));
            }
            if (sortField == SortField.Title)
            {
                queryOptions.OrderBy.Add(new SortOrder("SortTitle", Order.ASC));
            }
            if (sortField == SortField.TitleReverse)
            {
                queryOptions.OrderBy.Add(new SortOrder("SortTitle", Order.DESC));
            }
            if (sortField == SortField.Authors)
            {
                queryOptions.OrderBy.Add(new SortOrder("SortAuthors", Order.ASC));
            }
            if (sortField == SortField.AuthorsReverse)
            {
                queryOptions.OrderBy.Add(new SortOrder("SortAuthors", Order.DESC));
            }
            if (sortField == SortField.PublicationYear)
            {
                queryOptions.OrderBy.Add(new SortOrder("SortYear", Order.ASC));
            }
            if (sortField == SortField.PublicationYearReverse)
            {
                queryOptions.OrderBy.Add(new SortOrder("SortYear", Order.DESC));
            }
        }

        /// <summary>
        /// Sets up multi-select faceting. Each selected filter becomes a tagged filter query, and
        /// the facet for that same field excludes its own tag, so its counts still show the other
        /// values the user could add.
        /// </summary>
        private void SetFacetOptions(QueryOptions queryOptions, SearchOptionDto searchOption)
        {
            //Exclusions
            var facetProperties = (from SolrFacetAttribute x in ReflectionClass.GetFacetPropertyAttributesOfClassHavingAttribute(typeof (CatalogueToBeIndexed), typeof (SolrFacetAttribute)) select x).ToList();
            // Facets are requested in the order given by their attribute's Order value, which is
            // the order the facet loop in SetResultFacetInfo receives them from Solr.
            var facetPropertiesOrdered = facetProperties.OrderBy(x => x.Order).ToList();

            queryOptions.Facet = new FacetParameters();
            foreach (var solrFacetAttribute in facetPropertiesOrdered)
            {
                SolrFacetFieldQuery facet;
                // The match relies on FacetName being "Facet" followed by the filter field name.
                // The ex value "ex_" + FacetName then equals the tag "ex_Facet" + FilterField set
                // below.
                if (searchOption.SelectedFilters.Count(x => "Facet" + x.FilterField == solrFacetAttribute.FacetName) > 0)
                {
                    //exclude this tag from the facet
                    LocalParams localParams = new LocalParams();
                    localParams.Add("ex", "ex_" + solrFacetAttribute.FacetName);
                    facet = new SolrFacetFieldQuery(localParams + solrFacetAttribute.FacetName);
                }
                else
                {
                    facet = new SolrFacetFieldQuery(solrFacetAttribute.FacetName);
                }
                // MinCount 1 hides values with no matching documents, and Limit -1 returns all
                // values. Display trimming to five happens later in SetResultFacetInfo.
                facet.MinCount = 1;
                facet.Limit = -1;
                // In SolrNet true means sort by count, which matches the HighestOccurrenceOnTop
                // method. false sorts the values by their index order.
                facet.Sort = (solrFacetAttribute.SortMethod == SortMethod.HighestOccurrenceOnTop);
                queryOptions.Facet.Queries.Add(facet);
            }


            //Inclusions 
            var localfacets = searchOption.SelectedFilters.GroupBy(u => u.FilterField)
               .Select(grp => grp.ToList())
               .ToList();
            // Filters on the same field are combined with OR inside one filter query. Each field
            // gets its own filter query, and Solr combines filter queries with AND.
            foreach (var localfacetgrp in localfacets)
            {
                var criteria = new List<ISolrQuery>();
                string selectfield = string.Empty;
                foreach (var localfacet in localfacetgrp)
                {
                    criteria.Add(Query.Field("Facet" + localfacet.FilterField).Is(localfacet.SelectedValue));
                    selectfield = localfacet.FilterField.ToString();
                }
                LocalParams lp = new LocalParams();
                // This tag must match the ex name set for the same facet above. Otherwise
                // selecting a value would reduce that facet to the selected value alone.
                lp.Add("tag","ex_Facet" + selectfield);
                var localqry = lp + new SolrMultipleCriteriaQuery(criteria, "OR");
                // Filter queries narrow the results without changing their scores.
                queryOptions.FilterQueries.Add(localqry);
            }
        }

        /// <summary>
        /// Highlights the fixed set of text fields, plus any advanced-filter fields in use, so that
        /// their matches can show in the results.
        /// </summary>
        private void SetHighlightOptions(QueryOptions queryOptions, SearchOptionDto searchOption)
        {
            var fields = new List<string>()
                                              {
                                                  "Title",
                                                  "Authors",
                                                  "Subjects",
                                                  "Series",
                                                  "Contributors",
                                                  "Notes",
                                                  "Summary",
                                                  "ISBN"
                                              };
            // These checks only compare with "All", so an empty collection, format or location
            // value also adds its field, unlike the query builder, which treats empty as no
            // filter.
            if (searchOption.Query is AdvancedQueryDto)
            {
                if (((AdvancedQueryDto) searchOption.Query).AdvancedQueryCollection != "All")
                    fields.Add("Collections");
                if (((AdvancedQueryDto) searchOption.Query).AdvancedQueryFormat != "All")
                    fields.Add("Formats");
                if (((AdvancedQueryDto) searchOption.Query).AdvancedQueryLocation != "All")
                    fields.Add("Locations");
                if (!string.IsNullOrEmpty(((AdvancedQueryDto) searchOption.Query).AdvancedQueryPubDateFrom) ||
                    !string.IsNullOrEmpty(((AdvancedQueryDto) searchOption.Query).AdvancedQueryPubDateTo))
                    fields.Add("PublicationDate");
            }
            // Up to ten fragments per field, each about _highlightSnippetSize characters long.
            // RequireFieldMatch limits highlights to the fields the query actually matched. The
            // fast vector highlighter needs term vectors stored for these fields in the Solr
            // schema.
            queryOptions.Highlight = new HighlightingParameters
                                         {
                                             Fields = fields,
                                             BeforeTerm = _highlightHtmlPre,
                                             AfterTerm = _highlightHtmlPost,
                                             Snippets = 10,
                                             MaxAnalyzedChars = 1000000,
                                             Fragsize = _highlightSnippetSize,
                                             UseFastVectorHighlighter = true,
                                             RequireFieldMatch = true,
                                         };
        }

        /// <summary>
        /// Runs the query on the search core and fills the DTO's hit count, document list and
        /// elapsed time. It returns the raw results so that highlights and facets can be read from
        /// them.
        /// </summary>
        private SolrQueryResults<TSolrDocument> ExecuteSearch(ISolrQuery query, CatalogueSearchResultCallResultDto<List<TSolrDocument>> callResultDto, QueryOptions queryOptions)
        {
            // The time is measured around the whole round trip, network included, using the wall
            // clock. It is not Solr's own reported query time.
            var startTime = DateTime.Now;

            var solr = SolrDatacontextFactory<TSolrDocument>.GetDataContext(_solrSearchCoreUrl);
            SolrQueryResults<TSolrDocument> serviceResult;
            try
            {
                serviceResult = solr.Query(query, queryOptions);
            }
            catch (SolrNetException soe)
            {
                // Both catches rethrow as a plain Exception with a descriptive message. The
                // calling method's catch then logs it and records that message.
                throw new Exception("Solr search server exception: " + (soe.InnerException ?? soe).Message + " - either the network connection is down (404) or the search query contains invalid characters (400)" );
            }catch (Exception ex)
            {
                throw new Exception("Solr search server exception: " + ex.Message);
            }

            var endTime = DateTime.Now;
            var duration = endTime - startTime;

            // NumFound is the total number of matches across all pages, while ServiceResult holds
            // only the current page.
            callResultDto.NumberOfSearchResults = serviceResult.NumFound;
            callResultDto.ServiceResult = serviceResult.ToList();
            callResultDto.QueryTimeInMilliseconds = duration.TotalMilliseconds;

            return serviceResult;
        }

        /// <summary>
        /// Attaches each highlight as "Field: fragment" to the result document with the same Id.
        /// This requires the documents to be CatalogueSearchResult instances.
        /// </summary>
        private void SetResultHighlightInfo(CatalogueSearchResultCallResultDto<List<TSolrDocument>> callResultDto, SolrQueryResults<TSolrDocument> results)
        {
            if (results.Highlights == null)
            {
                return;
            }
            ISolrDocument solrDocument;
            foreach (var highlight in results.Highlights)
            {
                // Highlights are keyed by document Id, which is why TSolrDocument must expose Id
                // through ISolrDocument.
                solrDocument = callResultDto.ServiceResult.FirstOrDefault(x => x.Id == highlight.Key);

                foreach (var snippet in highlight.Value.Snippets)
                {
                    foreach (var value in snippet.Value)
                    {
                        ((CatalogueSearchResult)solrDocument).Highlights.Add(snippet.Key + ": " + value);
                        // The break only ends the inner loop, so every field still adds its
                        // fragments but Locations adds just its first one.
                        if (snippet.Key == "Locations") break; //only want one location
                    }
                }
            }
        }

        /// <summary>
        /// Overload for GetSpecified. No prefix is put in front of the value names.
        /// </summary>
        private void SetResultFacetInfo(CatalogueSearchResultCallResultDto<List<TSolrDocument>> callResultDto, SolrQueryResults<TSolrDocument> results, List<String> fullListFacets)
        {
            SetResultFacetInfo(callResultDto, results, string.Empty, fullListFacets);
        }

        /// <summary>
        /// Overload for autocomplete. Its empty fullListFacets list means that known facets show at
        /// most five values.
        /// </summary>
        private void SetResultFacetInfo(CatalogueSearchResultCallResultDto<List<TSolrDocument>> callResultDto, SolrQueryResults<TSolrDocument> results, string queryPrefix) {
            SetResultFacetInfo(callResultDto,results,queryPrefix,new List<String>());
        }

        /// <summary>
        /// Turns each Solr facet into a FacetDto. Facets with a known attribute are named after
        /// their filter field and show five values unless listed in fullListFacets. Any other
        /// facet, such as an autocomplete facet, keeps its Solr name and lists all of its values.
        /// </summary>
        private void SetResultFacetInfo(CatalogueSearchResultCallResultDto<List<TSolrDocument>> callResultDto, SolrQueryResults<TSolrDocument> results, string queryPrefix, List<String> fullListFacets)
        {
            if (results.FacetFields != null)
            {
                foreach (var facetField in results.FacetFields)
                {
                    var facetDto = new FacetDto();
                    // Reads the facet attributes by reflection from CatalogueToBeIndexed, once for
                    // each facet field in the response.
                    var facetPropertyAttributeList = (from SolrFacetAttribute x in ReflectionClass.GetFacetPropertyAttributesOfClassHavingAttribute(typeof(CatalogueToBeIndexed), typeof(SolrFacetAttribute))
                                                      select x).ToList();

                    var facetPropertiesAttribute = facetPropertyAttributeList.Find(x => x.FacetName == facetField.Key);

                    if (facetPropertiesAttribute != null)
                    {
                        facetDto.HeaderName = facetPropertiesAttribute.FilterField.ToString();
                        // CountVisible tells the client how many values to show before expanding,
                        // while CountTotal is the number of distinct values Solr returned.
                        facetDto.CountVisible = 5;
                        if (fullListFacets.Exists(x => x == facetDto.HeaderName))
                        {
                            facetDto.CountVisible = facetField.Value.Count;
                        }
                        facetDto.CountTotal = facetField.Value.Count;
                        var num = 0;

                        var dictionary = facetField.Value;
                        // Publication-date values are reordered by count, highest first, before
                        // they are trimmed. Other facets keep the order Solr returned.
                        if (facetField.Key == "FacetPublicationDate")
                        {
                            dictionary = facetField.Value.OrderByDescending(x => x.Value).ToDictionary(pair => pair.Key, pair => pair.Value);
                        }
                        

                        foreach (var pair in dictionary)
                        {
                            // For facets not in fullListFacets, num stops the loop at the sixth
                            // value, so at most five sub-facets are added. Facets that are in the
                            // list add every value.
                            if (!fullListFacets.Exists(x => x == facetDto.HeaderName))
                            {
                                num++;
                                if (num > 5) break;
                            }
                            var subFacetDto = new SubFacetDto();
                            subFacetDto.Name = queryPrefix + pair.Key;
                            subFacetDto.Count = pair.Value;
                            facetDto.SubFacets.Add(subFacetDto);
                        }
                    }
                    else
                    {
                        // Facets with no matching attribute keep their Solr field name as header
                        // and list every value. This is how all autocomplete suggestions pass
                        // through, with the typed prefix in front.
                        facetDto.HeaderName = facetField.Key;
                        facetDto.CountTotal = facetField.Value.Count;
                        facetDto.CountVisible = facetField.Value.Count;
                        foreach (var pair in facetField.Value)
                        {
                            var subFacetDto = new SubFacetDto();
                            subFacetDto.Name = queryPrefix + pair.Key;
                            subFacetDto.Count = pair.Value;
                            facetDto.SubFacets.Add(subFacetDto);
                        }
                    }
                    callResultDto.Facets.Add(facetDto);
                }
            }
        }

        /// <summary>
        /// Solr reports success with status 0 in the response header. Any other status is logged
        /// without a stack trace and recorded with the fixed message "CouldntConnectToSolr".
        /// </summary>
        private bool IsTransactionValid(SolrNet.ResponseHeader responseHeader, CallResultDto<bool> callResultDto)
        {
            // The caller stops at the first false result, leaving ServiceResult false.
            if (responseHeader.Status != 0)
            {
                HandleException(callResultDto, new Exception("CouldntConnectToSolr"), false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// The HandleFunctionalError overloads differ only in the DTO type they accept. Each one
        /// logs the message and adds it to the result, without throwing.
        /// </summary>
        private void HandleFunctionalError(CallResultDto<List<TSolrDocument>> callResult, string errorMessage)
        {
            _log.Error(errorMessage);
            callResult.AddException(new ServiceExceptionDto(errorMessage));
        }

        private void HandleFunctionalError(CallResultDto<TSolrDocument> callResult, string errorMessage)
        {
            _log.Error(errorMessage);
            callResult.AddException(new ServiceExceptionDto(errorMessage));
        }

        private void HandleFunctionalError(CallResultDto<bool> callResult, string errorMessage)
        {
            _log.Error(errorMessage);
            callResult.AddException(new ServiceExceptionDto(errorMessage));
        }

        private void HandleFunctionalError(CatalogueSearchResultCallResultDto<List<TSolrDocument>> callResult, string errorMessage)
        {
            _log.Error(errorMessage);
            callResult.AddException(new ServiceExceptionDto(errorMessage));
        }

        /// <summary>
        /// The HandleException overloads log the exception, with its stack trace when
        /// includeStackTrace is true, and add only its message to the result DTO.
        /// </summary>
        private void HandleException(CallResultDto<bool> callResult, Exception exception, bool includeStackTrace)
        {
            if (includeStackTrace) _log.Error(exception.Message, exception);
            else _log.Error(exception.Message);

            callResult.AddException(new ServiceExceptionDto(exception.Message));
        }

        private void HandleException(CallResultDto<TSolrDocument> callResult, Exception exception, bool includeStackTrace)
        {
            if (includeStackTrace) _log.Error(exception.Message, exception);
            else _log.Error(exception.Message);

            callResult.AddException(new ServiceExceptionDto(exception.Message));
        }

        private void HandleException(CatalogueSearchResultCallResultDto<List<TSolrDocument>> callResult, Exception exception, bool includeStackTrace)
        {
            if (includeStackTrace) _log.Error(exception.Message, exception);
            else _log.Error(exception.Message);

            callResult.AddException(new ServiceExceptionDto(exception.Message));
        }

        private void HandleException(CatalogueSearchResultCallResultDto<TSolrDocument> callResult, Exception exception, bool includeStackTrace)
        {
            if (includeStackTrace) _log.Error(exception.Message, exception);
            else _log.Error(exception.Message);

            callResult.AddException(new ServiceExceptionDto(exception.Message));
        }
        #endregion
        #endregion
    }
}
