/*
 * Turns search-service results into DTOs at four levels: a wrapped single result, a wrapped paged
 * list with search metadata, a bare list and a single record. Each outer overload loops or
 * delegates down to the single-record Convert, so every record goes through the same field copy.
 * The two wrapped overloads also carry over the source's exceptions and validation results. Which
 * overload runs is chosen by the argument's static type.
 */
using System.Collections.Generic;
using VELTARIX.OPEN.Contracts.Datacontracts;
using VELTARIX.OPEN.Contracts.Datacontracts.CallResults;
using VELTARIX.OPEN.SearchServices.Repository;

namespace VELTARIX.OPEN.SearchServices.Mapper
{
    public class CatalogueSearchResultToCatalogueSearchResultDtoConverter
    {
        /// <summary>
        /// A null ServiceResult still yields a non-null empty DTO because the single-record
        /// overload accepts null, but a null source throws when ServiceResult is read.
        /// </summary>
        public static CallResultDto<CatalogueSearchResultDto> Convert(CallResultDto<CatalogueSearchResult> source)
        {
            CallResultDto<CatalogueSearchResultDto> target = new CallResultDto<CatalogueSearchResultDto>();
            target.ServiceResult = Convert(source.ServiceResult);
            // Errors are copied alongside the payload so a failed call keeps its exceptions and
            // validation results for the caller even when the result is empty.
            target.AddExceptions(source.ServiceExceptions);
            target.AddValidationResults(source.ValidationResults);
            return target;
        }

        /// <summary>
        /// Besides the records, this overload copies the total count, facets and query time, so
        /// paging and facet display survive the conversion.
        /// </summary>
        public static CatalogueSearchResultCallResultDto<List<CatalogueSearchResultDto>> Convert(CatalogueSearchResultCallResultDto<List<CatalogueSearchResult>> source)
        {
            CatalogueSearchResultCallResultDto<List<CatalogueSearchResultDto>> target = new CatalogueSearchResultCallResultDto<List<CatalogueSearchResultDto>>();
            // A null ServiceResult list throws here because foreach needs a collection; an empty
            // list gives an empty result with the metadata still copied.
            foreach (CatalogueSearchResult catalogueSearchResult in source.ServiceResult)
            {
                target.ServiceResult.Add(Convert(catalogueSearchResult));
            }
            target.NumberOfSearchResults = source.NumberOfSearchResults;
            target.Facets = source.Facets;
            target.QueryTimeInMilliseconds = source.QueryTimeInMilliseconds;
            target.AddExceptions(source.ServiceExceptions);
            target.AddValidationResults(source.ValidationResults);
            return target;
        }

        public static List<CatalogueSearchResultDto> Convert(List<CatalogueSearchResult> source)
        {
            List<CatalogueSearchResultDto> target = new List<CatalogueSearchResultDto>();
            foreach (CatalogueSearchResult catalogueSearchResult in source)
            {
                target.Add(Convert(catalogueSearchResult));
            }
            return target;
        }

        public static CatalogueSearchResultDto Convert(CatalogueSearchResult source)
        {
            // The DTO is created before the null check, so a null record maps to an empty DTO
            // rather than null, keeping outputs one-to-one with inputs.
            CatalogueSearchResultDto catalogueSearchResultDto = new CatalogueSearchResultDto();
            if (source != null)
            {
                catalogueSearchResultDto.Authors = source.Authors;
                catalogueSearchResultDto.NumberOfAvailableItems = source.NumberOfAvailableItems;
                // Each stock item string becomes its own StockItemDto, in source order.
                foreach (string item in source.StockItems)
                {
                    catalogueSearchResultDto.StockItemDtos.Add(new StockItemDto(item));
                }

                catalogueSearchResultDto.Collections = source.Collections;
                catalogueSearchResultDto.Formats = source.Formats;
                catalogueSearchResultDto.Id = source.Id;
                catalogueSearchResultDto.Score = source.Score.ToString();
                catalogueSearchResultDto.Highlights = source.Highlights;
                catalogueSearchResultDto.IsReservable = source.IsReservable;
                catalogueSearchResultDto.IsAvailable = source.IsAvailable;
                catalogueSearchResultDto.ISBN = source.ISBN;
                catalogueSearchResultDto.ISSN = source.ISSN;
                catalogueSearchResultDto.Locations = source.Locations;
                catalogueSearchResultDto.Notes = source.Notes;
                catalogueSearchResultDto.Contributors = source.Contributors;
                catalogueSearchResultDto.PhysicalDescription = source.PhysicalDescription;
                catalogueSearchResultDto.PublicationDate = source.PublicationDate;
                catalogueSearchResultDto.Publisher = source.Publisher;
                catalogueSearchResultDto.Subjects = source.Subjects;
                catalogueSearchResultDto.Summary = source.Summary;
                catalogueSearchResultDto.Title = source.Title;
                catalogueSearchResultDto.Languages = source.Languages;
                catalogueSearchResultDto.OtherLinks = source.OtherLinks;
                catalogueSearchResultDto.DateReceivedYyyymmdd = source.DateReceivedYyyymmdd.ToString();
                catalogueSearchResultDto.Series = source.Series;
            }
            return catalogueSearchResultDto;
        }
    }
}
