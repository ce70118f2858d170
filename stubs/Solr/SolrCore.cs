// Stand-in for a Solr server (none can be had here): one core, its Lucene.Net index, its updates
// and its select handler.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Lucene.Net.Documents;
using Lucene.Net.Index;
using Lucene.Net.QueryParsers.Classic;
using Lucene.Net.Search;
using Lucene.Net.Search.Highlight;
using Lucene.Net.Store;

namespace Solr
{
    /// <summary>
    /// One core. Adds and deletes are seen by searches from the next commit on.
    /// </summary>
    public class SolrCore
    {
        private readonly SolrSchema _schema;
        private readonly RAMDirectory _directory = new RAMDirectory();
        private readonly IndexWriter _writer;
        private DirectoryReader _reader;

        internal SolrCore(SolrSchema schema)
        {
            _schema = schema;
            _writer = new IndexWriter(_directory, new IndexWriterConfig(SolrSchema.Version, schema.Analyzer));
            Commit();
        }

        /// <summary>
        /// Adds documents given as field names with their values, replacing those with the same
        /// unique key, and fills the copy fields.
        /// </summary>
        public void Add(IEnumerable<Dictionary<string, List<string>>> documents)
        {
            foreach (var fields in documents)
            {
                var document = new Document();
                var copies = _schema.CopyFields.Where(c => fields.ContainsKey(c.Key)).SelectMany(c => fields[c.Key].Select(v => (Field: c.Value, Value: v)));
                foreach (var (field, value) in fields.SelectMany(f => f.Value.Select(v => (Field: f.Key, Value: v))).Concat(copies))
                {
                    if (!_schema.AllFields.Contains(field))
                    {
                        throw new ArgumentException("unknown field '" + field + "'");
                    }
                    var store = _schema.StoredFields.Contains(field) ? Field.Store.YES : Field.Store.NO;
                    document.Add(_schema.TextFields.Contains(field) ? new TextField(field, value, store) : new StringField(field, value, store));
                }
                _writer.UpdateDocument(new Term(_schema.UniqueKey, fields[_schema.UniqueKey][0]), document);
            }
        }

        public void DeleteById(IEnumerable<string> ids)
        {
            _writer.DeleteDocuments(ids.Select(id => new Term(_schema.UniqueKey, id)).ToArray());
        }

        public void DeleteByQuery(string query)
        {
            _writer.DeleteDocuments(Parse(query, null));
        }

        public void Commit()
        {
            _writer.Commit();
            _reader = DirectoryReader.Open(_directory);
        }

        public void Optimize()
        {
            _writer.ForceMerge(1);
            Commit();
        }

        /// <summary>
        /// Replaces this core's index by the master's committed index.
        /// </summary>
        internal void FetchIndex(SolrCore master)
        {
            _writer.DeleteAll();
            _writer.AddIndexes(master._reader);
            Commit();
        }

        /// <summary>
        /// Answers a select request: q (with local params qf and bq), fq (with tag), start, rows,
        /// fl, sort, facet.field (with ex) and its per-field limit, mincount, prefix and sort, and
        /// hl with its fields, tags, snippets and fragment size.
        /// </summary>
        public SolrResponse Select(IEnumerable<KeyValuePair<string, string>> parameters)
        {
            var lookup = parameters.ToLookup(p => p.Key, p => p.Value);
            // A parameter given more than once counts by its last value in this stub, whereas
            // Solr's single-valued reads take the first.
            string Param(string name, string fallback) => lookup[name].LastOrDefault() ?? fallback;
            var reader = _reader;
            var searcher = new IndexSearcher(reader);

            // Only qf and bq are taken from the local params, and the text always goes through
            // Lucene's classic multi-field parser; Solr instead picks the query parser from the
            // local params' type or defType, and qf and bq apply only to its dismax parsers.
            var localParams = ReadLocalParams(Param("q", "*:*"), out var text);
            var fields = localParams.TryGetValue("qf", out var qf) ? qf.Split(' ', StringSplitOptions.RemoveEmptyEntries) : null;
            var query = string.IsNullOrWhiteSpace(text) ? new BooleanQuery() : Parse(text, fields);
            var scored = query;
            if (localParams.TryGetValue("bq", out var bq))
            {
                scored = new BooleanQuery { { query, Occur.MUST }, { Parse(bq, fields), Occur.SHOULD } };
            }
            var filters = lookup["fq"]
                .Select(fq => (Tags: ReadLocalParams(fq, out var filter).GetValueOrDefault("tag", "").Split(',', StringSplitOptions.RemoveEmptyEntries), Query: Parse(filter, null)))
                .ToList();

            var start = int.Parse(Param("start", "0"));
            var rows = int.Parse(Param("rows", "10"));
            var top = searcher.Search(scored, ToFilter(filters.Select(f => f.Query)), Math.Max(1, start + rows), ReadSort(Param("sort", "score desc")), true, false);
            var page = top.ScoreDocs.Skip(start).Take(rows).ToList();
            // In this stub fl is split on commas only, whereas Solr also accepts field names
            // separated by spaces.
            var fl = Param("fl", "*").Split(',');
            var response = new SolrResponse { NumFound = top.TotalHits };
            foreach (var hit in page)
            {
                var document = searcher.Doc(hit.Doc).Fields
                    .Where(f => fl.Contains("*") || fl.Contains(f.Name))
                    .GroupBy(f => f.Name)
                    .ToDictionary(g => g.Key, g => g.Select(f => f.GetStringValue()).ToList());
                if (fl.Contains("score"))
                {
                    document["score"] = new List<string> { hit.Score.ToString("R", CultureInfo.InvariantCulture) };
                }
                response.Documents.Add(document);
            }

            if (Param("facet", "false") == "true")
            {
                response.FacetFields = new Dictionary<string, ICollection<KeyValuePair<string, int>>>();
                foreach (var facetField in lookup["facet.field"])
                {
                    var excluded = ReadLocalParams(facetField, out var field).GetValueOrDefault("ex", "").Split(',', StringSplitOptions.RemoveEmptyEntries);
                    string FieldParam(string name, string fallback) => Param("f." + field + ".facet." + name, Param("facet." + name, fallback));
                    var filter = ToFilter(filters.Where(f => !f.Tags.Intersect(excluded).Any()).Select(f => f.Query));
                    var docs = searcher.Search(query, filter, Math.Max(1, reader.MaxDoc)).ScoreDocs.Select(d => d.Doc).ToHashSet();
                    var limit = int.Parse(FieldParam("limit", "100"));
                    var byCount = FieldParam("sort", limit > 0 ? "count" : "index") == "count";
                    response.FacetFields[field] = CountTerms(reader, field, docs, FieldParam("prefix", ""), int.Parse(FieldParam("mincount", "0")), limit, byCount);
                }
            }

            if (Param("hl", "false") == "true")
            {
                response.Highlighting = new Dictionary<string, Dictionary<string, List<string>>>();
                var formatter = new SimpleHTMLFormatter(Param("hl.simple.pre", "<em>"), Param("hl.simple.post", "</em>"));
                var snippets = int.Parse(Param("hl.snippets", "1"));
                var fragsize = int.Parse(Param("hl.fragsize", "100"));
                var requireFieldMatch = Param("hl.requireFieldMatch", "false") == "true";
                foreach (var hit in page)
                {
                    var stored = searcher.Doc(hit.Doc);
                    var highlights = new Dictionary<string, List<string>>();
                    foreach (var field in Param("hl.fl", "").Split(',', StringSplitOptions.RemoveEmptyEntries))
                    {
                        var highlighter = new Highlighter(formatter, new QueryScorer(query, reader, requireFieldMatch ? field : null))
                        {
                            TextFragmenter = fragsize > 0 ? new SimpleFragmenter(fragsize) : new NullFragmenter(),
                            MaxDocCharsToAnalyze = int.Parse(Param("hl.maxAnalyzedChars", "51200"))
                        };
                        var fragments = stored.GetValues(field)
                            .SelectMany(value => highlighter.GetBestFragments(_schema.Analyzer, field, value, snippets))
                            .Take(snippets)
                            .ToList();
                        if (fragments.Count > 0)
                        {
                            highlights[field] = fragments;
                        }
                    }
                    response.Highlighting[stored.Get(_schema.UniqueKey)] = highlights;
                }
            }
            return response;
        }

        private Query Parse(string text, string[] fields)
        {
            // Without qf, unfielded terms search the unique key field in this stub; Solr's
            // standard parser takes its default field from the df parameter, which this stub never
            // reads.
            var query = new MultiFieldQueryParser(SolrSchema.Version, fields ?? new[] { _schema.UniqueKey }, _schema.Analyzer).Parse(text);
            if (query is BooleanQuery boolean && boolean.Clauses.Count > 0 && boolean.Clauses.All(c => c.Occur == Occur.MUST_NOT))
            {
                boolean.Add(new MatchAllDocsQuery(), Occur.MUST);
            }
            return query;
        }

        private static Filter ToFilter(IEnumerable<Query> queries)
        {
            var all = new BooleanQuery();
            foreach (var query in queries)
            {
                all.Add(query, Occur.MUST);
            }
            return all.Clauses.Count == 0 ? null : new QueryWrapperFilter(all);
        }

        private static Sort ReadSort(string sort)
        {
            return new Sort(sort.Split(',')
                .Select(s => s.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries))
                .Select(s => s[0] == "score"
                    ? new SortField(null, SortFieldType.SCORE, s[1] == "asc")
                    : new SortField(s[0], SortFieldType.STRING, s[1] == "desc"))
                .ToArray());
        }

        private static List<KeyValuePair<string, int>> CountTerms(IndexReader reader, string field, HashSet<int> docs, string prefix, int minCount, int limit, bool byCount)
        {
            var counts = new List<KeyValuePair<string, int>>();
            var terms = MultiFields.GetTerms(reader, field)?.GetEnumerator();
            var liveDocs = MultiFields.GetLiveDocs(reader);
            while (terms != null && terms.MoveNext())
            {
                var term = terms.Term.Utf8ToString();
                if (!term.StartsWith(prefix, StringComparison.Ordinal))
                {
                    continue;
                }
                var postings = terms.Docs(liveDocs, null);
                var count = 0;
                while (postings.NextDoc() != DocIdSetIterator.NO_MORE_DOCS)
                {
                    count += docs.Contains(postings.DocID) ? 1 : 0;
                }
                if (count >= minCount)
                {
                    counts.Add(new KeyValuePair<string, int>(term, count));
                }
            }
            var ordered = byCount ? counts.OrderByDescending(c => c.Value) : counts.AsEnumerable();
            return (limit < 0 ? ordered : ordered.Take(limit)).ToList();
        }

        /// <summary>
        /// Reads local params such as {!tag=a qf='b c'} from the start of a parameter value.
        /// </summary>
        private static Dictionary<string, string> ReadLocalParams(string text, out string rest)
        {
            var localParams = new Dictionary<string, string>();
            rest = text;
            if (!text.StartsWith("{!", StringComparison.Ordinal))
            {
                return localParams;
            }
            var i = 2;
            while (text[i] != '}')
            {
                if (text[i] == ' ')
                {
                    i++;
                    continue;
                }
                var equals = text.IndexOf('=', i);
                var key = text.Substring(i, equals - i);
                var value = new StringBuilder();
                i = equals + 1;
                var quote = text[i] == '\'' || text[i] == '"' ? text[i++] : ' ';
                while (quote == ' ' ? text[i] != ' ' && text[i] != '}' : text[i] != quote)
                {
                    if (text[i] == '\\' && quote != ' ')
                    {
                        i++;
                    }
                    value.Append(text[i++]);
                }
                i += quote == ' ' ? 0 : 1;
                localParams[key] = value.ToString();
            }
            rest = text.Substring(i + 1);
            return localParams;
        }
    }

    /// <summary>
    /// The answer to a select request; FacetFields and Highlighting are null unless asked for.
    /// </summary>
    public class SolrResponse
    {
        public int NumFound { get; set; }

        public List<Dictionary<string, List<string>>> Documents { get; } = new List<Dictionary<string, List<string>>>();

        public Dictionary<string, ICollection<KeyValuePair<string, int>>> FacetFields { get; set; }

        public Dictionary<string, Dictionary<string, List<string>>> Highlighting { get; set; }
    }
}
