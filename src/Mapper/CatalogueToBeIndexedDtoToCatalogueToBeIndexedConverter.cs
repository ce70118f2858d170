/*
 * Builds indexing documents from their contract DTOs at three levels: a call result, a list and a
 * single item. The call-result and list overloads hand each item to the single-item overload. That
 * overload copies fields across, flattens stock items into strings and derives a sort key from the
 * first author.
 */
using System.Collections.Generic;
using System.Linq;
using VELTARIX.OPEN.Contracts.Datacontracts;
using VELTARIX.OPEN.Contracts.Datacontracts.CallResults;
using VELTARIX.OPEN.SearchServices.Repository;

namespace VELTARIX.OPEN.SearchServices.Mapper
{
    public class CatalogueToBeIndexedDtoToCatalogueToBeIndexedConverter
    {
        #region Converts

        /// <summary>
        /// Converts the payload and carries the source's exceptions and validation results over to
        /// the new call result.
        /// </summary>
        public static CallResultDto<CatalogueToBeIndexed> Convert(CallResultDto<CatalogueToBeIndexedDto> source)
        {
            CallResultDto<CatalogueToBeIndexed> result = new CallResultDto<CatalogueToBeIndexed>();
            result.ServiceResult = Convert(source.ServiceResult);
            result.AddExceptions(source.ServiceExceptions);
            result.AddValidationResults(source.ValidationResults);
            return result;
        }

        /// <summary>
        /// Items keep their source order; a null element becomes an empty document through the
        /// single-item overload rather than being dropped.
        /// </summary>
        public static List<CatalogueToBeIndexed> Convert(List<CatalogueToBeIndexedDto> source)
        {
            List<CatalogueToBeIndexed> catalogueToBeIndexed = new List<CatalogueToBeIndexed>();
            foreach (CatalogueToBeIndexedDto catalogueToBeIndexedDto in source)
            {
                catalogueToBeIndexed.Add(Convert(catalogueToBeIndexedDto));
            }

            return catalogueToBeIndexed;
        }

        public static CatalogueToBeIndexed Convert(CatalogueToBeIndexedDto source)
        {
            CatalogueToBeIndexed destination = new CatalogueToBeIndexed();
            // A null source yields a new, unfilled document, not null.
            if (source != null)
            {
                destination.Authors = source.Authors;
                
                destination.NumberOfAvailableItems = source.NumberOfAvailableItems;
                // Each stock item is stored as whatever its ToString returns, in source order.
                foreach (StockItemDto dto in source.StockItemDtos)
                {
                    destination.StockItems.Add(dto.ToString());
                }
                destination.Collections = source.Collections;
                destination.Formats = source.Formats;
                destination.Id = source.Id;
                destination.IsAvailable = source.IsAvailable;
                destination.IsReservable = source.IsReservable;
                destination.ISBN = source.ISBN;
                destination.ISSN = source.ISSN;
                destination.Locations = source.Locations;
                destination.Notes = source.Notes;
                destination.Contributors = source.Contributors;
                destination.PhysicalDescription = source.PhysicalDescription;
                destination.PublicationDate = source.PublicationDate;
                destination.Publisher = source.Publisher;
                destination.Subjects = source.Subjects;
                destination.Summary = source.Summary;
                destination.Title = source.Title;               
                destination.Languages = source.Languages;
                destination.OtherLinks = source.OtherLinks;
                // System is written out because the class's own Convert overloads would otherwise
                // hide System.Convert.
                destination.DateReceivedYyyymmdd = System.Convert.ToInt32(source.DateReceivedYyyymmdd);
                // The sort key is the first author, or null when there are no authors.
                destination.SortAuthors = source.Authors.FirstOrDefault();
                destination.Series = source.Series;

            }

            return destination;
        }

        #endregion

    }
}
