/*
 * Exercises DomainObjectMapper along the path a record takes. An index DTO becomes an index
 * document, a search hit becomes a search DTO inside its call result, and that DTO maps back to an
 * index DTO. A type pair without a converter throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VELTARIX.OPEN.Contracts.Datacontracts;
using VELTARIX.OPEN.Contracts.Datacontracts.CallResults;
using VELTARIX.OPEN.SearchServices.Mapper;
using VELTARIX.OPEN.SearchServices.Repository;
using Xunit;

namespace VELTARIX.OPEN.SearchServices.Tests
{
    public class MapperTests
    {
        private readonly DomainObjectMapper _mapper = new DomainObjectMapper();

        [Fact]
        public void Map_TurnsRecordsIntoIndexDocuments_AndSearchResultsIntoDtos_AndBack()
        {
            var record = new CatalogueToBeIndexedDto { Id = "1", Title = "Harry Potter", Authors = { "Rowling, J. K.", "GrandPré, Mary" }, DateReceivedYyyymmdd = "20240315" };
            record.StockItemDtos.Add(new StockItemDto("Main Library: on shelf"));

            var document = _mapper.Map<List<CatalogueToBeIndexedDto>, List<CatalogueToBeIndexed>>(new List<CatalogueToBeIndexedDto> { record }).Single();

            // With two authors, the sort value is the first one.
            Assert.Equal("Rowling, J. K.", document.SortAuthors);
            // The received date string "20240315" becomes the integer 20240315, and it comes back
            // as the same string below.
            Assert.Equal(20240315, document.DateReceivedYyyymmdd);
            Assert.Equal(new[] { "Main Library: on shelf" }, document.StockItems);

            var hits = new CatalogueSearchResultCallResultDto<List<CatalogueSearchResult>> { NumberOfSearchResults = 1 };
            hits.ServiceResult.Add(new CatalogueSearchResult { Id = "1", Title = "Harry Potter", Score = 2, DateReceivedYyyymmdd = 20240315, StockItems = { "Main Library: on shelf" } });

            var dtos = _mapper.Map<CatalogueSearchResultCallResultDto<List<CatalogueSearchResult>>, CatalogueSearchResultCallResultDto<List<CatalogueSearchResultDto>>>(hits);
            var dto = dtos.ServiceResult.Single();

            Assert.Equal(1, dtos.NumberOfSearchResults);
            // The numeric score 2 becomes the string "2", and the hit count of 1 is carried over.
            Assert.Equal("2", dto.Score);
            Assert.Equal("20240315", dto.DateReceivedYyyymmdd);
            Assert.Equal("Main Library: on shelf", dto.StockItemDtos.Single().ToString());

            var back = _mapper.Map<CatalogueSearchResultDto, CatalogueToBeIndexedDto>(dto);

            Assert.Equal("Harry Potter", back.Title);
            Assert.Equal("20240315", back.DateReceivedYyyymmdd);
            // The stock item list is shared, not copied, so changing one DTO's list changes the
            // other's.
            Assert.Same(dto.StockItemDtos, back.StockItemDtos);
        }

        [Fact]
        public void Map_WithoutAConverterForTheTypePair_Throws()
        {
            // No converter exists from an index document back to an index DTO.
            Assert.Throws<NotImplementedException>(() => _mapper.Map<CatalogueToBeIndexed, CatalogueToBeIndexedDto>(new CatalogueToBeIndexed()));
        }
    }
}
