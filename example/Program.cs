/*
 * Indexes the catalogue records of the JSON file named by the first argument, then searches them
 * for the remaining arguments and prints the hits with their highlights, the facets and the
 * autocompletion suggestions. A SolrServer is created for the address in solrDetails. Two
 * SolrRepository instances built from the same details do the work: one is typed for records to
 * index and one for search results. The records are added, committed and replicated before any
 * search, and the mapper converts between the contract DTOs and the repository types in both
 * directions. Errors carried in each call result are printed, and the run goes on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using log4net;
using log4net.Config;
using Solr;
using VELTARIX.OPEN.Contracts.Datacontracts;
using VELTARIX.OPEN.Contracts.Datacontracts.CallResults;
using VELTARIX.OPEN.SearchServices.Mapper;
using VELTARIX.OPEN.SearchServices.Repository;

namespace VELTARIX.OPEN.SearchServices.Example
{
    /// <summary>
    /// Starts the Solr stand-in, indexes the records of a JSON file and searches them for the
    /// words given: dotnet run --project example -- example/records.json potter
    /// </summary>
    public static class Program
    {
        public static void Main(string[] args)
        {
            // Log4net's BasicConfigurator attaches a console appender to the entry assembly's
            // repository, so the logger handed to both repositories writes to the console.
            BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetEntryAssembly()));
            var log = LogManager.GetLogger(typeof(Program));
            var solrDetails = new SolrDetailsDto
            {
                SolrServerAddress = "http://127.0.0.1:8983/solr/",
                SolrSearchCoreName = "search",
                SolrIndexCoreName = "index",
                HighlightHtmlPre = "[",
                HighlightHtmlPost = "]",
                HighlightSnippetSize = 60
            };
            // schema.xml is looked up in the build output directory, so it must be copied there;
            // the using declaration disposes the server when Main returns.
            using var server = new SolrServer(solrDetails.SolrServerAddress, Path.Combine(AppContext.BaseDirectory, "schema.xml"), solrDetails.SolrSearchCoreName, solrDetails.SolrIndexCoreName);
            var mapper = new DomainObjectMapper();
            var indexRepository = new SolrRepository<CatalogueToBeIndexed>(log, solrDetails);
            var searchRepository = new SolrRepository<CatalogueSearchResult>(log, solrDetails);

            var json = File.ReadAllText(args[0]);
            // A blank file gives an empty list, because JsonSerializer throws on empty input; with
            // no first argument, args[0] throws before this.
            var records = string.IsNullOrWhiteSpace(json) ? new List<CatalogueToBeIndexedDto>() : JsonSerializer.Deserialize<List<CatalogueToBeIndexedDto>>(json);
            PrintExceptions(indexRepository.AddToIndex(mapper.Map<List<CatalogueToBeIndexedDto>, List<CatalogueToBeIndexed>>(records)));
            PrintExceptions(indexRepository.CommitChanges());
            PrintExceptions(searchRepository.ReplicateSolrServers());

            // The remaining arguments form the query: "records.json harry potter" gives "harry
            // potter", and with no words left it is the empty string.
            var words = string.Join(" ", args.Skip(1));
            var searchOption = new SearchOptionDto { Query = new QuickQueryDto { QueryString = words }, PageSize = 10 };
            var hits = mapper.Map<CatalogueSearchResultCallResultDto<List<CatalogueSearchResult>>, CatalogueSearchResultCallResultDto<List<CatalogueSearchResultDto>>>(searchRepository.GetSpecified(searchOption, new List<string>()));
            PrintExceptions(hits);
            // NumberOfSearchResults is the total hit count, so it can be larger than the at most
            // ten hits that PageSize 10 lets through to the loop below.
            Console.WriteLine(hits.NumberOfSearchResults + " hits for \"" + words + "\"");
            foreach (var hit in hits.ServiceResult)
            {
                Console.WriteLine("  " + hit.Id + " " + hit.Title + " (score " + hit.Score + ")");
                hit.Highlights.ForEach(highlight => Console.WriteLine("      " + highlight));
            }
            Console.WriteLine("Facets:");
            foreach (var facet in hits.Facets)
            {
                Console.WriteLine("  " + facet.HeaderName + ": " + string.Join(", ", facet.SubFacets.Select(s => s.Name + " (" + s.Count + ")")));
            }

            var suggestions = mapper.Map<CatalogueSearchResultCallResultDto<List<CatalogueSearchResult>>, CallResultDto<List<KeyValuePair<string, string>>>>(searchRepository.GetAutoCompletionList(words, 5, "AllAutoComplete"));
            PrintExceptions(suggestions);
            Console.WriteLine("Suggestions: " + string.Join(", ", suggestions.ServiceResult.Select(s => s.Key + " (" + s.Value + ")")));
        }

        /// <summary>
        /// Only the messages of ServiceExceptions are printed; ValidationResults are not shown.
        /// </summary>
        private static void PrintExceptions<T>(CallResultDto<T> callResult)
        {
            callResult.ServiceExceptions.ForEach(exception => Console.WriteLine("Error: " + exception.Message));
        }
    }
}
