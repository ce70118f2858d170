// Stand-in for a Solr server (none can be had here): what it reads of a core's schema.xml.
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Lucene.Net.Analysis;
using Lucene.Net.Analysis.Core;
using Lucene.Net.Analysis.Miscellaneous;
using Lucene.Net.Analysis.Standard;
using Lucene.Net.Analysis.Util;
using Lucene.Net.Util;

namespace Solr
{
    /// <summary>
    /// The fields, copy fields and unique key of a schema. Fields of a solr.TextField type are
    /// split into lower-cased words; the values of all others are kept whole.
    /// </summary>
    internal class SolrSchema
    {
        public const LuceneVersion Version = LuceneVersion.LUCENE_48;

        public SolrSchema(string schemaFile)
        {
            var schema = XDocument.Load(schemaFile).Root;
            var textTypes = schema.Descendants("fieldType")
                .Where(t => (string)t.Attribute("class") == "solr.TextField")
                .Select(t => (string)t.Attribute("name"))
                .ToHashSet();
            var fields = schema.Descendants("field").ToList();
            UniqueKey = ((string)schema.Element("uniqueKey")).Trim();
            TextFields = fields.Where(f => textTypes.Contains((string)f.Attribute("type"))).Select(f => (string)f.Attribute("name")).ToHashSet();
            StoredFields = fields.Where(f => (string)f.Attribute("stored") != "false").Select(f => (string)f.Attribute("name")).ToHashSet();
            AllFields = fields.Select(f => (string)f.Attribute("name")).ToHashSet();
            CopyFields = schema.Descendants("copyField")
                .Select(c => new KeyValuePair<string, string>((string)c.Attribute("source"), (string)c.Attribute("dest")))
                .ToList();
            var words = new StandardAnalyzer(Version, CharArraySet.Empty);
            Analyzer = new PerFieldAnalyzerWrapper(new KeywordAnalyzer(), TextFields.ToDictionary(f => f, f => (Analyzer)words));
        }

        public string UniqueKey { get; }

        public HashSet<string> AllFields { get; }

        public HashSet<string> TextFields { get; }

        public HashSet<string> StoredFields { get; }

        public List<KeyValuePair<string, string>> CopyFields { get; }

        public Analyzer Analyzer { get; }
    }
}
