// Stand-in for the SolrNet client library (no registry here serves it): the mapping attributes.
using System;

namespace SolrNet.Attributes
{
    /// <summary>
    /// Maps a property to the Solr field of the given name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SolrFieldAttribute : Attribute
    {
        public SolrFieldAttribute(string fieldName)
        {
            FieldName = fieldName;
        }

        public string FieldName { get; }
    }

    /// <summary>
    /// Maps a property to the schema's unique key field.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class SolrUniqueKeyAttribute : SolrFieldAttribute
    {
        public SolrUniqueKeyAttribute(string fieldName) : base(fieldName)
        {
        }
    }
}
