// Stand-in for the SolrNet client library (no registry here serves it): queries and the text
// that Solr reads for them.
using System.Collections.Generic;
using System.Linq;
using SolrNet.DSL;

namespace SolrNet
{
    /// <summary>
    /// A query; ToString gives its Solr query text.
    /// </summary>
    public interface ISolrQuery
    {
    }

    /// <summary>
    /// A query given as Solr query text.
    /// </summary>
    public class SolrQuery : ISolrQuery
    {
        private readonly string _query;

        public SolrQuery(string query)
        {
            _query = query;
        }

        public override string ToString()
        {
            return _query;
        }
    }

    /// <summary>
    /// Queries joined by one operator, in parentheses.
    /// </summary>
    public class SolrMultipleCriteriaQuery : ISolrQuery
    {
        private readonly IEnumerable<ISolrQuery> _queries;
        private readonly string _operator;

        public SolrMultipleCriteriaQuery(IEnumerable<ISolrQuery> queries, string @operator)
        {
            _queries = queries;
            _operator = @operator;
        }

        public override string ToString()
        {
            return "(" + string.Join(" " + _operator + " ", _queries) + ")";
        }
    }

    /// <summary>
    /// Local parameters put before a query or a facet field: {!key='value' ...}.
    /// </summary>
    public class LocalParams : Dictionary<string, string>
    {
        public LocalParams()
        {
        }

        public LocalParams(IDictionary<string, string> parameters) : base(parameters)
        {
        }

        public override string ToString()
        {
            return "{!" + string.Join(" ", this.Select(p => p.Key + "='" + p.Value.Replace("\\", "\\\\").Replace("'", "\\'") + "'")) + "}";
        }

        public static string operator +(LocalParams localParams, string text)
        {
            return localParams.ToString() + text;
        }

        public static ISolrQuery operator +(LocalParams localParams, ISolrQuery query)
        {
            return new SolrQuery(localParams.ToString() + query);
        }
    }
}

namespace SolrNet.DSL
{
    /// <summary>
    /// Builds field queries: Query.Field("f").Is("v") gives f:"v".
    /// </summary>
    public static class Query
    {
        public static FieldQueryBuilder Field(string field)
        {
            return new FieldQueryBuilder(field);
        }
    }

    /// <summary>
    /// The field part of a field query.
    /// </summary>
    public class FieldQueryBuilder
    {
        private readonly string _field;

        public FieldQueryBuilder(string field)
        {
            _field = field;
        }

        public ISolrQuery Is(string value)
        {
            return new SolrQuery(_field + ":\"" + value.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"");
        }
    }
}
