namespace VELTARIX.OPEN.Contracts.Datacontracts
{
    /// <summary>
    /// The facets a search can be filtered on; "Facet" and the name give the index field.
    /// </summary>
    public enum FilterField
    {
        PublicationDate,
        Publisher,
        Availability,
        Author,
        Authors,
        Location,
        Libraries,
        Subject,
        Subjects,
        Format,
        Formats,
        Collection,
        Collections,
        Language,
        Languages
    }

    /// <summary>
    /// The orders a search result can be sorted in.
    /// </summary>
    public enum SortField
    {
        Relevance,
        Availability,
        AvailabilityReverse,
        Title,
        TitleReverse,
        Authors,
        AuthorsReverse,
        PublicationYear,
        PublicationYearReverse
    }

    /// <summary>
    /// The fields a line of the advanced search can search.
    /// </summary>
    public enum SearchField
    {
        Title,
        Subjects,
        Series,
        Notes,
        Summary,
        Authors,
        Contributors,
        ISBN
    }

    /// <summary>
    /// How far back the advanced search looks for newly received items.
    /// </summary>
    public enum NewItemsType
    {
        Last7Days,
        Last14Days,
        LastMonth,
        Last3Months
    }
}
