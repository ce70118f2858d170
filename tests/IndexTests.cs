/*
 * Checks that changes made through the index repository reach searches only after both a commit on
 * the index core and a replication to the search core. Deletes by document, by id and of
 * everything follow the same rule. Rebuilding overwrites only the records it is given, and reload
 * and replication report failure for an unknown core.
 */
using System.Collections.Generic;
using log4net;
using VELTARIX.OPEN.Contracts.Datacontracts;
using VELTARIX.OPEN.SearchServices.Repository;
using Xunit;
using static VELTARIX.OPEN.SearchServices.Tests.Catalogue;

namespace VELTARIX.OPEN.SearchServices.Tests
{
    public class IndexTests
    {
        /// <summary>
        /// Replicates first, so the result shows the index core's committed state rather than what
        /// the search core last copied.
        /// </summary>
        private static List<string> Visible()
        {
            Assert.True(Index.ReplicateSolrServers().ServiceResult);
            return FindAll();
        }

        [Fact]
        public void Adds_ShowAfterCommit_AndDeletesRemoveByDocumentDocumentsIdAndAll()
        {
            Load();
            Assert.True(Index.AddToIndex(Record("1", "One")).ServiceResult);
            Assert.True(Index.AddToIndex(new[] { Record("2", "Two"), Record("3", "Three"), Record("4", "Four"), Record("5", "Five") }).ServiceResult);
            // The five adds are uncommitted, and replication copies only committed content, so
            // nothing shows yet.
            Assert.Empty(Visible());
            Assert.True(Index.CommitChanges().ServiceResult);
            Assert.Equal(new[] { "1", "2", "3", "4", "5" }, Visible());

            Assert.True(Index.DeleteIndex(Record("1", "One")).ServiceResult);
            Assert.True(Index.DeleteIndex(new[] { Record("2", "Two"), Record("3", "Three") }).ServiceResult);
            Assert.True(Index.DeleteIndex("4").ServiceResult);
            // The deletes of 1, of 2 and 3, and of id 4 take effect only once committed, so all
            // five remain until then.
            Assert.Equal(new[] { "1", "2", "3", "4", "5" }, Visible());
            Assert.True(Index.CommitChanges().ServiceResult);
            Assert.Equal(new[] { "5" }, Visible());

            Assert.True(Index.DeleteIndex().ServiceResult);
            Assert.True(Index.CommitChanges().ServiceResult);
            Assert.Empty(Visible());
        }

        [Fact]
        public void RebuildIndex_ReplacesAndCommitsTheGivenDocuments_AndOptimizeKeepsThem()
        {
            Load(Record("1", "Old title"), Record("2", "Other"));

            Assert.True(Index.RebuildIndex(new[] { Record("1", "New title") }).ServiceResult);
            Assert.True(Index.OptimizeIndex().ServiceResult);

            // Rebuild leaves record 2 in place, and the lower-case query "new" finds record 1 by
            // its replaced title.
            Assert.Equal(new[] { "1", "2" }, Visible());
            Assert.Equal(new[] { "1" }, Find(new QuickQueryDto { QueryString = "new" }));
        }

        [Fact]
        public void Replication_CopiesTheCommittedIndex_AndCoreReloadAnswers_UnlessTheCoreIsUnknown()
        {
            Load(Record("1", "One"));
            Assert.True(Index.AddToIndex(Record("2", "Two")).ServiceResult);
            Assert.True(Index.CommitChanges().ServiceResult);
            // Without a new replication the search core still holds the loaded state, so only
            // record 1 shows.
            Assert.Equal(new[] { "1" }, FindAll());

            // Replication asked for through the search repository also pulls the committed index,
            // so record 2 appears.
            Assert.True(Search.ReplicateSolrServers().ServiceResult);
            Assert.Equal(new[] { "1", "2" }, FindAll());
            Assert.True(Search.RestartSolrService().ServiceResult);

            var missing = new SolrRepository<CatalogueSearchResult>(LogManager.GetLogger(typeof(IndexTests)), new SolrDetailsDto
            {
                SolrServerAddress = SolrDetails.SolrServerAddress,
                SolrSearchCoreName = "missing",
                SolrIndexCoreName = SolrDetails.SolrIndexCoreName
            });
            // A repository whose search core name is unknown gets false with exceptions, for both
            // reload and replication, instead of a thrown error.
            var restart = missing.RestartSolrService();
            Assert.False(restart.ServiceResult);
            Assert.NotEmpty(restart.ServiceExceptions);
            var replicate = missing.ReplicateSolrServers();
            Assert.False(replicate.ServiceResult);
            Assert.NotEmpty(replicate.ServiceExceptions);
        }
    }
}
