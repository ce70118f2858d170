// Stand-in for the SolrNet client library (no registry here serves it): the operations on a core,
// the connection, the start-up that registers them, and the results. Requests go to the Solr
// stand-in's core that the connection's URL names, in this process.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using CommonServiceLocator;
using Solr;
using SolrNet.Attributes;
using SolrNet.Commands.Parameters;
using SolrNet.Exceptions;
using SolrNet.Impl;

namespace SolrNet
{
    /// <summary>
    /// Searches and updates the documents of type T in one core.
    /// </summary>
    public interface ISolrOperations<T>
    {
        SolrQueryResults<T> Query(string query, QueryOptions options);
        SolrQueryResults<T> Query(ISolrQuery query, QueryOptions options);
        ResponseHeader Add(T document);
        ResponseHeader AddRange(IEnumerable<T> documents);
        ResponseHeader Delete(T document);
        ResponseHeader Delete(IEnumerable<T> documents);
        ResponseHeader Delete(string id);
        ResponseHeader Delete(ISolrQuery query);
        ResponseHeader Commit();
        ResponseHeader Optimize();
    }

    /// <summary>
    /// The header of Solr's answer; Status 0 is success.
    /// </summary>
    public class ResponseHeader
    {
        public int Status { get; set; }
    }

    /// <summary>
    /// The documents of one page of hits, with the number of all hits, highlights by document id
    /// and facet counts by field.
    /// </summary>
    public class SolrQueryResults<T> : List<T>
    {
        public int NumFound { get; set; }

        public IDictionary<string, HighlightedSnippets> Highlights { get; set; }

        public IDictionary<string, ICollection<KeyValuePair<string, int>>> FacetFields { get; set; }
    }

    /// <summary>
    /// The highlighted snippets of one document by field.
    /// </summary>
    public class HighlightedSnippets
    {
        public IDictionary<string, List<string>> Snippets { get; set; }
    }

    /// <summary>
    /// Registers the operations for a document type with the service locator.
    /// </summary>
    public static class Startup
    {
        public static void Init<T>(SolrConnection connection) where T : new()
        {
            Container.Instance.Register(typeof(ISolrOperations<T>), new SolrOperations<T>(connection));
            ServiceLocator.SetLocatorProvider(() => Container.Instance);
        }
    }

    internal class Container : ServiceLocatorImplBase
    {
        public static readonly Container Instance = new Container();

        private readonly Dictionary<Type, object> _instances = new Dictionary<Type, object>();

        public void Register(Type serviceType, object instance)
        {
            _instances[serviceType] = instance;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            return _instances[serviceType];
        }

        protected override IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            return _instances.Where(i => i.Key == serviceType).Select(i => i.Value);
        }
    }

    internal class SolrOperations<T> : ISolrOperations<T> where T : new()
    {
        private static readonly List<(PropertyInfo Property, string Field)> MappedProperties = typeof(T).GetProperties()
            .Where(p => p.GetCustomAttribute<SolrFieldAttribute>() != null)
            .Select(p => (p, p.GetCustomAttribute<SolrFieldAttribute>().FieldName))
            .ToList();

        private readonly SolrConnection _connection;

        public SolrOperations(SolrConnection connection)
        {
            _connection = connection;
        }

        public SolrQueryResults<T> Query(string query, QueryOptions options)
        {
            return Query(new SolrQuery(query), options);
        }

        public SolrQueryResults<T> Query(ISolrQuery query, QueryOptions options)
        {
            var response = Send(core => core.Select(ToParameters(query, options)));
            var results = new SolrQueryResults<T> { NumFound = response.NumFound, FacetFields = response.FacetFields };
            results.AddRange(response.Documents.Select(ToDocument));
            if (response.Highlighting != null)
            {
                results.Highlights = response.Highlighting.ToDictionary(h => h.Key, h => new HighlightedSnippets { Snippets = h.Value });
            }
            return results;
        }

        public ResponseHeader Add(T document)
        {
            return AddRange(new[] { document });
        }

        public ResponseHeader AddRange(IEnumerable<T> documents)
        {
            return Update(core => core.Add(documents.Select(ToFields).ToList()));
        }

        public ResponseHeader Delete(T document)
        {
            return Delete(new[] { document });
        }

        public ResponseHeader Delete(IEnumerable<T> documents)
        {
            var uniqueKey = typeof(T).GetProperties().First(p => p.GetCustomAttribute<SolrUniqueKeyAttribute>() != null);
            return Update(core => core.DeleteById(documents.Select(d => Format(uniqueKey.GetValue(d))).ToList()));
        }

        public ResponseHeader Delete(string id)
        {
            return Update(core => core.DeleteById(new[] { id }));
        }

        public ResponseHeader Delete(ISolrQuery query)
        {
            return Update(core => core.DeleteByQuery(query.ToString()));
        }

        public ResponseHeader Commit()
        {
            return Update(core => core.Commit());
        }

        public ResponseHeader Optimize()
        {
            return Update(core => core.Optimize());
        }

        private ResponseHeader Update(Action<SolrCore> request)
        {
            Send<object>(core =>
            {
                request(core);
                return null;
            });
            // Updates here always give a new header with Status 0, whereas SolrNet reads the
            // header from Solr's response.
            return new ResponseHeader();
        }

        private TResult Send<TResult>(Func<SolrCore, TResult> request)
        {
            try
            {
                // The core is reached in this process through SolrServer.GetCore, not over HTTP as
                // SolrNet sends its requests. Every failure comes back as a SolrNetException that
                // wraps the cause.
                return request(SolrServer.GetCore(_connection.ServerUrl));
            }
            catch (Exception exception)
            {
                throw new SolrNetException(exception.Message, exception);
            }
        }

        private static List<KeyValuePair<string, string>> ToParameters(ISolrQuery query, QueryOptions options)
        {
            var parameters = new List<KeyValuePair<string, string>>();
            void Add(string name, object value)
            {
                if (value != null)
                {
                    parameters.Add(new KeyValuePair<string, string>(name, Format(value)));
                }
            }

            Add("q", query);
            Add("start", options.Start);
            Add("rows", options.Rows);
            if (options.Fields.Count > 0)
            {
                Add("fl", string.Join(",", options.Fields));
            }
            if (options.OrderBy.Count > 0)
            {
                Add("sort", string.Join(",", options.OrderBy.Select(o => o.FieldName + " " + o.Order.ToString().ToLowerInvariant())));
            }
            foreach (var filterQuery in options.FilterQueries)
            {
                Add("fq", filterQuery);
            }
            if (options.Facet != null)
            {
                Add("facet", true);
                foreach (var facet in options.Facet.Queries)
                {
                    Add("facet.field", facet.Field);
                    var prefix = "f." + facet.Field.Substring(facet.Field.IndexOf('}') + 1) + ".facet.";
                    Add(prefix + "limit", facet.Limit);
                    Add(prefix + "mincount", facet.MinCount);
                    Add(prefix + "prefix", facet.Prefix);
                    Add(prefix + "sort", facet.Sort == null ? null : facet.Sort.Value ? "count" : "index");
                }
            }
            var highlight = options.Highlight;
            if (highlight != null)
            {
                Add("hl", true);
                Add("hl.fl", string.Join(",", highlight.Fields));
                Add("hl.simple.pre", highlight.BeforeTerm);
                Add("hl.simple.post", highlight.AfterTerm);
                Add("hl.snippets", highlight.Snippets);
                Add("hl.fragsize", highlight.Fragsize);
                Add("hl.maxAnalyzedChars", highlight.MaxAnalyzedChars);
                Add("hl.requireFieldMatch", highlight.RequireFieldMatch);
                Add("hl.useFastVectorHighlighter", highlight.UseFastVectorHighlighter);
            }
            return parameters;
        }

        private static Dictionary<string, List<string>> ToFields(T document)
        {
            var fields = new Dictionary<string, List<string>>();
            foreach (var (property, field) in MappedProperties)
            {
                var value = property.GetValue(document);
                var values = value is IEnumerable items && !(value is string) ? items.Cast<object>() : new[] { value };
                var texts = values.Where(v => v != null).Select(Format).ToList();
                if (texts.Count > 0)
                {
                    fields[field] = texts;
                }
            }
            return fields;
        }

        private static T ToDocument(Dictionary<string, List<string>> fields)
        {
            var document = new T();
            foreach (var (property, field) in MappedProperties)
            {
                if (fields.TryGetValue(field, out var values))
                {
                    var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
                    property.SetValue(document, type == typeof(List<string>) ? values.ToList() : Convert.ChangeType(values[0], type, CultureInfo.InvariantCulture));
                }
            }
            return document;
        }

        private static string Format(object value)
        {
            return value is bool flag ? (flag ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}

namespace SolrNet.Impl
{
    /// <summary>
    /// The URL of one core of a Solr server.
    /// </summary>
    public class SolrConnection
    {
        public SolrConnection(string serverUrl)
        {
            ServerUrl = serverUrl;
        }

        public string ServerUrl { get; }

        /// <summary>
        /// Timeout is stored but never read in this stub, whereas SolrNet applies it to its HTTP
        /// requests.
        /// </summary>
        public int Timeout { get; set; }
    }
}

namespace SolrNet.Exceptions
{
    /// <summary>
    /// A request that Solr failed; InnerException holds the cause.
    /// </summary>
    public class SolrNetException : Exception
    {
        public SolrNetException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
