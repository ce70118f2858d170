/*
 * Starts one in-process Solr server on a loopback port, with a "search" and an "index" core read
 * from schema.xml beside the test binaries, and gives every test the same two repositories over
 * it: Index writes to the index core and Search reads the search core. Load empties the index,
 * adds, commits and replicates, so that afterwards the search core holds exactly the given
 * records. Find and FindAll then query the search core. Test parallelization is off for the whole
 * assembly because all tests share these cores and replace their content.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using log4net;
using Solr;
using VELTARIX.OPEN.Contracts.Datacontracts;
using VELTARIX.OPEN.SearchServices.Repository;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace VELTARIX.OPEN.SearchServices.Tests
{
    /// <summary>
    /// The Solr stand-in that every test shares, with the repositories a caller makes: one for the
    /// index core and one for the search core.
    /// </summary>
    public static class Catalogue
    {
        public static readonly SolrDetailsDto SolrDetails = new SolrDetailsDto
        {
            SolrServerAddress = "http://127.0.0.1:18983/solr/",
            SolrSearchCoreName = "search",
            SolrIndexCoreName = "index",
            HighlightHtmlPre = "<b>",
            HighlightHtmlPost = "</b>",
            HighlightSnippetSize = 100
        };

        /// <summary>
        /// Static fields initialize in textual order, so the server is listening before the
        /// repositories below are built, and touching any member of Catalogue starts it.
        /// </summary>
        public static readonly SolrServer Server = new SolrServer(SolrDetails.SolrServerAddress, Path.Combine(AppContext.BaseDirectory, "schema.xml"), "search", "index");

        public static readonly SolrRepository<CatalogueToBeIndexed> Index = new SolrRepository<CatalogueToBeIndexed>(LogManager.GetLogger(typeof(Catalogue)), SolrDetails);

        public static readonly SolrRepository<CatalogueSearchResult> Search = new SolrRepository<CatalogueSearchResult>(LogManager.GetLogger(typeof(Catalogue)), SolrDetails);

        public static CatalogueToBeIndexed Record(string id, string title, string author = "Rowling, J. K.", string location = "Main Library", string year = "1997", int received = 20000101, params string[] subjects)
        {
            return new CatalogueToBeIndexed
            {
                Id = id,
                Title = title,
                Authors = new List<string> { author },
                Locations = new List<string> { location },
                PublicationDate = year,
                DateReceivedYyyymmdd = received,
                Subjects = subjects.ToList()
            };
        }

        /// <summary>
        /// Replaces the whole index by the records, commits and replicates it to the search core.
        /// </summary>
        public static void Load(params CatalogueToBeIndexed[] records)
        {
            Assert.True(Index.DeleteIndex().ServiceResult);
            Assert.True(Index.AddToIndex(records).ServiceResult);
            Assert.True(Index.CommitChanges().ServiceResult);
            Assert.True(Index.ReplicateSolrServers().ServiceResult);
        }

        public static List<string> Ids(IEnumerable<CatalogueSearchResult> hits)
        {
            return hits.Select(h => h.Id).ToList();
        }

        public static List<string> FindAll()
        {
            return Find(new SavedListQueryDto { QueryString = "*:*" });
        }

        public static List<string> Find(QueryDto query)
        {
            var result = Search.GetSpecified(new SearchOptionDto { Query = query }, new List<string>());
            Assert.Empty(result.ServiceExceptions);
            // Ids are sorted so that assertions do not depend on the score order of the hits; for
            // example, hits "2", "10", "1" compare as "1", "10", "2".
            return Ids(result.ServiceResult).OrderBy(id => id).ToList();
        }
    }
}
