/*
 * Copies a search hit's record members into a new CatalogueToBeIndexedDto, leaving behind the
 * hit-only Score and Highlights, so that a hit can be handled as a record again.
 */
using VELTARIX.OPEN.Contracts.Datacontracts;

namespace VELTARIX.OPEN.SearchServices.Mapper
{
    /// <summary>
    /// Maps a search hit back to a record to be indexed. Lists are assigned by reference.
    /// </summary>
    public class CatalogueSearchResultDtoToCatalogueToBeIndexedDtoConverter
    {
        #region Converts

        /// <summary>
        /// A null source gives an empty CatalogueToBeIndexedDto rather than null.
        /// </summary>
        public static CatalogueToBeIndexedDto Convert(CatalogueSearchResultDto source)
        {
            // The destination's own empty lists are replaced whenever source is not null, so a
            // list that is null on the source is null on the result too.
            CatalogueToBeIndexedDto destination = new CatalogueToBeIndexedDto();
            if (source != null)
            {
                // All 23 members of CatalogueToBeIndexedDto are copied here; a member added to
                // that class must be added to this list as well, or hits mapped back will lose it.
                destination.Authors = source.Authors;
                destination.NumberOfAvailableItems = source.NumberOfAvailableItems;
                destination.StockItemDtos = source.StockItemDtos;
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
                destination.DateReceivedYyyymmdd = source.DateReceivedYyyymmdd;
                destination.Series = source.Series;
            }

            return destination;
        }

        #endregion
    }
}
