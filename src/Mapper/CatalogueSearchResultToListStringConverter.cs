/*
 * Flattens every facet of a search result into one list of value and count pairs, ordered by facet
 * and then by value within each facet, with each count turned into a string. The source's
 * exceptions and validation messages are carried over, so the caller still sees errors; the hits
 * and NumberOfSearchResults are not copied.
 */
using System.Collections.Generic;
using VELTARIX.OPEN.Contracts.Datacontracts;
using VELTARIX.OPEN.Contracts.Datacontracts.CallResults;
using VELTARIX.OPEN.SearchServices.Repository;

namespace VELTARIX.OPEN.SearchServices.Mapper
{
    /// <summary>
    /// Turns the facet values of a search, such as autocompletion suggestions, into pairs of the
    /// value and its count.
    /// </summary>
    public class CatalogueSearchResultToListStringConverter
    {
        #region Converts

        public static CallResultDto<List<KeyValuePair<string, string>>> Convert(CatalogueSearchResultCallResultDto<List<CatalogueSearchResult>> source)
        {
            CallResultDto<List<KeyValuePair<string, string>>> target = new CallResultDto<List<KeyValuePair<string, string>>>();
            target.ServiceResult = new List<KeyValuePair<string, string>>();
            // Values are not merged across facets: facets A{x:3} and B{x:1} give ("x","3") then
            // ("x","1").
            foreach (FacetDto facet in source.Facets)
            {
                foreach (SubFacetDto subFacet in facet.SubFacets)
                {
                    target.ServiceResult.Add(new KeyValuePair<string, string>(subFacet.Name, subFacet.Count.ToString()));
                }
            }
            target.AddExceptions(source.ServiceExceptions);
            target.AddValidationResults(source.ValidationResults);
            return target;
        }

        #endregion
    }
}
