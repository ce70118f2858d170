/*
 * Exercises the catalogue search service end to end against small record sets. Each test loads its
 * own records through the statically imported Catalogue helpers, then calls GetSpecified, GetById
 * or GetAutoCompletionList and checks the hits, their order, the facets and the error messages.
 * The assertions lean on the field values that Record fills in when an argument is left out, so
 * changing those defaults can break several tests at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELTARIX.OPEN.Contracts.Datacontracts;
using VELTARIX.OPEN.Contracts.Datacontracts.CallResults;
using VELTARIX.OPEN.SearchServices.Mapper;
using VELTARIX.OPEN.SearchServices.Repository;
using Xunit;
using static VELTARIX.OPEN.SearchServices.Tests.Catalogue;

namespace VELTARIX.OPEN.SearchServices.Tests
{
    public class SearchTests
    {
        [Fact]
        public void QuickSearch_RanksTheBestMatchFirst_WithScoresHighlightsAndFacetCounts()
        {
            // Record 3 also mentions tea but matches neither word, so it must not be counted in
            // any facet; the facet counts cover only the hits.
            Load(Record("1", "Clay", location: "North Branch", subjects: "Potter"),
                Record("2", "Harry Potter and the Chamber of Secrets"),
                Record("3", "A History of Tea", location: "East Branch"),
                Record("4", "Harbor"),
                Record("5", "Tales", subjects: "Harbor lights"),
                Record("6", "You Cannot Stop Me"));

            var result = Search.GetSpecified(new SearchOptionDto { Query = new QuickQueryDto { QueryString = "harry potter" } }, new List<string>());

            // Record 2 matches both words in its title, while record 1 matches only "potter" in
            // its subjects. The stronger match therefore comes first.
            Assert.Equal(new[] { "2", "1" }, Ids(result.ServiceResult));
            Assert.Equal(2, result.NumberOfSearchResults);
            Assert.True(result.ServiceResult[0].Score > result.ServiceResult[1].Score);
            Assert.Contains("Title: <b>Harry</b> <b>Potter</b> and the Chamber of Secrets", result.ServiceResult[0].Highlights);
            Assert.Contains("Subjects: <b>Potter</b>", result.ServiceResult[1].Highlights);
            var locations = result.Facets.Single(f => f.HeaderName == "Location").SubFacets;
            // Subfacet names pair with counts over the two hits. Record 2 gets the default
            // location, which the assertion shows is Main Library, and record 1 is in North
            // Branch, so each location counts 1.
            Assert.Equal(new[] { "Main Library 1", "North Branch 1" }, locations.Select(s => s.Name + " " + s.Count));
            // Record 5 has both words in its subjects, but record 4 has only "harbor" in its
            // title, so record 5 outranks it.
            Assert.Equal(new[] { "5", "4" }, Ids(Search.GetSpecified(new SearchOptionDto { Query = new QuickQueryDto { QueryString = "harbor lights" } }, new List<string>()).ServiceResult));
            Assert.Equal(new[] { "6" }, Find(new QuickQueryDto { QueryString = "cannot stop" }));
        }

        [Fact]
        public void AdvancedSearch_JoinsTwoLinesByAnd_AndKeepsLocationNewestItemsAndYears()
        {
            // Received dates are eight-digit year-month-day integers, so "today" has to be built
            // the same way to fall inside the Last7Days window.
            var today = int.Parse(DateTime.Now.ToString("yyyyMMdd"));
            Load(Record("1", "Harry Potter", received: today),
                Record("2", "Harry Potter", received: int.Parse(DateTime.Now.AddDays(-30).ToString("yyyyMMdd"))),
                Record("3", "Harry Potter", location: "North Branch", received: today),
                Record("4", "Harry Potter", year: "2005", received: today),
                Record("5", "Harry Potter", author: "Fitzhugh, Louise", received: today));

            var query = new AdvancedQueryDto
            {
                AdvancedQuery1 = new AdvancedQueryLineDto { Query = "harry", SearchField = SearchField.Title },
                AdvancedQuery2 = new AdvancedQueryLineDto { Query = "rowling", SearchField = SearchField.Authors, SearchOperator = "AND" },
                AdvancedQueryLocation = "Main Library",
                AdvancedQueryNewestItems = NewItemsType.Last7Days.ToString(),
                AdvancedQueryPubDateFrom = "1990",
                AdvancedQueryPubDateTo = "2000"
            };

            // Only record 1 passes every condition. Record 2 was received 30 days ago, record 3 is
            // in North Branch, record 4 is from 2005, which lies outside 1990–2000, and record 5
            // lacks the author "rowling". The defaults that Record supplies must therefore meet
            // all of the lines and filters.
            Assert.Equal(new[] { "1" }, Find(query));
        }

        [Fact]
        public void AdvancedSearch_JoinsLinesOfOneField_AndDropsTheOperatorOfTheFirstLineGiven()
        {
            Load(Record("1", "Harry Potter and the Chamber of Secrets", subjects: "Snakes"),
                Record("2", "Harry Potter and the Goblet of Fire", subjects: "Dragons"),
                Record("3", "Harriet the Spy"));

            var joined = new AdvancedQueryDto
            {
                AdvancedQuery1 = new AdvancedQueryLineDto { Query = "harry", SearchField = SearchField.Title },
                AdvancedQuery2 = new AdvancedQueryLineDto { Query = "chamber", SearchField = SearchField.Title, SearchOperator = "NOT" }
            };
            var secondLineFirst = new AdvancedQueryDto
            {
                AdvancedQuery2 = new AdvancedQueryLineDto { Query = "spy", SearchField = SearchField.Title, SearchOperator = "AND" }
            };
            var lastLinesOfOtherField = new AdvancedQueryDto
            {
                AdvancedQuery1 = new AdvancedQueryLineDto { Query = "harry harriet", SearchField = SearchField.Title },
                AdvancedQuery2 = new AdvancedQueryLineDto { Query = "snakes", SearchField = SearchField.Subjects, SearchOperator = "NOT" },
                AdvancedQuery3 = new AdvancedQueryLineDto { Query = "dragons", SearchField = SearchField.Subjects, SearchOperator = "NOT" }
            };

            // Title contains "harry" NOT "chamber" leaves only record 2.
            Assert.Equal(new[] { "2" }, Find(joined));
            Assert.Equal(new[] { "3" }, Find(secondLineFirst));
            // The title line matches all three records. The two NOT lines on Subjects are joined
            // together and remove the records about snakes and dragons, which leaves record 3.
            Assert.Equal(new[] { "3" }, Find(lastLinesOfOtherField));
        }

        [Fact]
        public void QueryStringSearches_AndGetById_FindTheirRecords()
        {
            Load(Record("1", "Harry Potter", subjects: "Wizards"), Record("2", "Harriet the Spy", subjects: "Spies"));

            // Each of these query types passes its QueryString through as field syntax, so
            // "Subjects:wizards" and "Id:1 OR Id:2" work as written.
            Assert.Equal(new[] { "1" }, Find(new SimilarItemQueryDto { QueryString = "Subjects:wizards" }));
            Assert.Equal(new[] { "1", "2" }, Find(new SavedListQueryDto { QueryString = "Id:1 OR Id:2" }));
            Assert.Equal(new[] { "2" }, Find(new MyCartQueryDto { QueryString = "Id:2" }));
            var byId = Search.GetById(new List<string> { "2" });
            Assert.Equal("Harriet the Spy", byId.ServiceResult.Single().Title);
        }

        [Fact]
        public void FacetFilters_NarrowTheHits_WhileTheFilteredFacetCountsItsOtherValues_SortedPagedAndListedInFull()
        {
            Load(Record("1", "Charlie", author: "Dahl, Roald", subjects: "Chocolate"),
                Record("2", "Alpha", author: "Rowling, J. K."),
                Record("3", "Bravo", author: "Dahl, Roald"),
                Record("4", "Delta", author: "Adams, Douglas", subjects: "Space"));
            var searchOption = new SearchOptionDto
            {
                Query = new SavedListQueryDto { QueryString = "*:*" },
                SortField = SortField.Title,
                SelectedFilters =
                {
                    new SelectedFilterDto { FilterField = FilterField.Author, SelectedValue = "Dahl, Roald" },
                    new SelectedFilterDto { FilterField = FilterField.Author, SelectedValue = "Rowling, J. K." }
                }
            };

            var result = Search.GetSpecified(searchOption, new List<string> { "Author" });

            // Sorting by title gives Alpha, Bravo, Charlie.
            Assert.Equal(new[] { "2", "3", "1" }, Ids(result.ServiceResult));
            var authors = result.Facets.Single(f => f.HeaderName == "Author");
            // The Author facet ignores its own filters, so it counts all four records. Dahl has 2
            // and the others have 1 each, and the tie is broken alphabetically.
            Assert.Equal(new[] { "Dahl, Roald 2", "Adams, Douglas 1", "Rowling, J. K. 1" }, authors.SubFacets.Select(s => s.Name + " " + s.Count));
            // Author was named in the list of facets to show in full, so every one of its 3 values
            // is visible. Subject was not named, so it keeps a limit of 5.
            Assert.Equal(3, authors.CountVisible);
            Assert.Equal(5, result.Facets.Single(f => f.HeaderName == "Subject").CountVisible);
            // The Subject facet does respect the author filters, which is why Space, from record
            // 4, is missing.
            Assert.Equal(new[] { "Chocolate" }, result.Facets.Single(f => f.HeaderName == "Subject").SubFacets.Select(s => s.Name));

            searchOption.StartIndex = 1;
            searchOption.PageSize = 1;
            var page = Search.GetSpecified(searchOption, new List<string>());
            // StartIndex is zero-based here, so index 1 with a page size of 1 returns the second
            // hit. The total still counts all 3.
            Assert.Equal(new[] { "3" }, Ids(page.ServiceResult));
            Assert.Equal(3, page.NumberOfSearchResults);
        }

        [Fact]
        public void AutoCompletion_SuggestsTheWordsThatCompleteTheLastTerm_AsKeyValuePairs()
        {
            Load(Record("1", "Harry Potter"), Record("2", "Harry Potter and the Goblet of Fire"), Record("3", "Potted Plants"));

            // The mapper turns the catalogue result into key/value pairs: the suggested phrase and
            // its count.
            var suggestions = new DomainObjectMapper().Map<CatalogueSearchResultCallResultDto<List<CatalogueSearchResult>>, CallResultDto<List<KeyValuePair<string, string>>>>(
                Search.GetAutoCompletionList("harry pot", 5, "AllAutoComplete"));

            // Only records 1 and 2 contain "harry" followed by a word starting with "pot". Record
            // 3 has "Potted" but no "harry", so it is not counted.
            Assert.Equal(new[] { new KeyValuePair<string, string>("harry potter", "2") }, suggestions.ServiceResult);
            Assert.Equal("QueryMustBeSpecified", Search.GetAutoCompletionList("", 5, "AllAutoComplete").ServiceExceptions.Single().Message);
        }

        [Fact]
        public void QuickSearch_ThatDoesNotParse_ReturnsTheSearchServerException()
        {
            Load(Record("1", "Harry Potter"));

            // The unbalanced parenthesis makes the query fail to parse. The server's error is
            // returned in ServiceExceptions along with an empty result, not thrown.
            var result = Search.GetSpecified(new SearchOptionDto { Query = new QuickQueryDto { QueryString = "harry (potter" } }, new List<string>());

            Assert.StartsWith("Solr search server exception: ", result.ServiceExceptions.Single().Message);
            Assert.Empty(result.ServiceResult);
        }
    }
}
