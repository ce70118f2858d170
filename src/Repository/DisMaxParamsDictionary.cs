using System.Collections.Generic;

namespace VELTARIX.OPEN.SearchServices.Repository
{
    /// <summary>
    /// The field lines of an advanced search: the operator and field as key, the searched text as
    /// value.
    /// </summary>
    public class DisMaxParamsDictionary : Dictionary<string, string>
    {
    }
}
