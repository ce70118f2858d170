/*
 * Routes a mapping request to the matching static converter by comparing the generic type
 * arguments against a fixed set of source and destination pairs. Each branch casts the source to
 * its exact type, calls the converter and casts the result back to TDestination. The first
 * matching pair wins, and any other pair throws.
 */
using System;
using VELTARIX.OPEN.Contracts.Datacontracts;
using VELTARIX.OPEN.Contracts.Datacontracts.CallResults;
using VELTARIX.OPEN.SearchServices.Repository;

namespace VELTARIX.OPEN.SearchServices.Mapper
{
    public class DomainObjectMapper
    {
        /// <summary>
        /// Converts TSource to TDestination using the matching converter.
        /// </summary>
        /// <typeparam name="TSource">The source type to map from</typeparam>
        /// <typeparam name="TDestination">The type to map to</typeparam>
        /// <param name="source">The object being mapped</param>
        /// <returns>A TDestination containing the mapped values.</returns>
        public TDestination Map<TSource, TDestination>(TSource source) where TDestination : class
        {


            // The test uses the declared type arguments, not the runtime type of source:
            // Map<object, List<CatalogueToBeIndexed>> called with a list at run time matches
            // nothing and throws.
            if (typeof(TSource) == typeof(System.Collections.Generic.List<CatalogueToBeIndexedDto>)
                  && typeof(TDestination) == typeof(System.Collections.Generic.List<CatalogueToBeIndexed>))
            {
                // Because both types were just matched exactly, neither as cast fails on type; it
                // only bridges the generic parameters to the concrete types the converter expects.
                return CatalogueToBeIndexedDtoToCatalogueToBeIndexedConverter.Convert(source as System.Collections.Generic.List<CatalogueToBeIndexedDto>) as TDestination;
            }

            if (typeof(TSource) == typeof(CatalogueToBeIndexedDto)
                  && typeof(TDestination) == typeof(CatalogueToBeIndexed))
            {
                return CatalogueToBeIndexedDtoToCatalogueToBeIndexedConverter.Convert(source as CatalogueToBeIndexedDto) as TDestination;
            }

            // Call results go to an overload that also carries exceptions and validation results
            // over.
            if (typeof(TSource) == typeof(CallResultDto<CatalogueToBeIndexedDto>) &&
                typeof(TDestination) == typeof(CallResultDto<CatalogueToBeIndexed>))
            {
                return CatalogueToBeIndexedDtoToCatalogueToBeIndexedConverter.Convert(source as CallResultDto<CatalogueToBeIndexedDto>) as TDestination;
            }


            // This pair runs the other way, from a search result DTO back to an indexing DTO,
            // through a separate converter.
            if (typeof(TSource) == typeof(CatalogueSearchResultDto)
                && typeof(TDestination) == typeof(CatalogueToBeIndexedDto))
            {
                return CatalogueSearchResultDtoToCatalogueToBeIndexedDtoConverter.Convert(source as CatalogueSearchResultDto) as TDestination;
            }
            // The single result, list and call-result forms of search results share one converter
            // class with matching overloads.
            if (typeof(TSource) == typeof(CatalogueSearchResult)
                && typeof(TDestination) == typeof(CatalogueSearchResultDto))
            {
                return CatalogueSearchResultToCatalogueSearchResultDtoConverter.Convert(source as CatalogueSearchResult) as TDestination;
            }
            if (typeof(TSource) == typeof(System.Collections.Generic.List<CatalogueSearchResult>)
                 && typeof(TDestination) == typeof(System.Collections.Generic.List<CatalogueSearchResultDto>))
            {
                return CatalogueSearchResultToCatalogueSearchResultDtoConverter.Convert(source as System.Collections.Generic.List<CatalogueSearchResult>) as TDestination;
            }
            if (typeof(TSource) == typeof(CallResultDto<CatalogueSearchResult>) &&
               typeof(TDestination) == typeof(CallResultDto<CatalogueSearchResultDto>))
            {
                return CatalogueSearchResultToCatalogueSearchResultDtoConverter.Convert(source as CallResultDto<CatalogueSearchResult>) as TDestination;
            }
            // This pair and the next start from the same source type; only the requested
            // destination picks between the full DTO list and key/value pairs.
            if (typeof(TSource) == typeof(CatalogueSearchResultCallResultDto<System.Collections.Generic.List<CatalogueSearchResult>>) &&
                typeof(TDestination) == typeof(CatalogueSearchResultCallResultDto<System.Collections.Generic.List<CatalogueSearchResultDto>>))
            {

                return CatalogueSearchResultToCatalogueSearchResultDtoConverter.Convert(source as CatalogueSearchResultCallResultDto<System.Collections.Generic.List<CatalogueSearchResult>>) as TDestination;
            }

            if (typeof(TSource) == typeof(CatalogueSearchResultCallResultDto<System.Collections.Generic.List<CatalogueSearchResult>>) &&
               typeof(TDestination) == typeof(CallResultDto<System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<string, string>>>))
            {

                return CatalogueSearchResultToListStringConverter.Convert(source as CatalogueSearchResultCallResultDto<System.Collections.Generic.List<CatalogueSearchResult>>) as TDestination;
            }

            // Reached for every pair not listed above, including list or item pairs declared
            // through a base type or interface.
            throw new NotImplementedException();
        }

    }
}
