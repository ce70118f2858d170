// Stand-in for a Solr server (none can be had here): runs in the caller's process, keeps its cores
// on Lucene.Net, and answers the core admin and replication requests over HTTP on its address.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Solr
{
    /// <summary>
    /// A Solr server with its cores, started on an address such as http://127.0.0.1:8983/solr/.
    /// </summary>
    public class SolrServer : IDisposable
    {
        private static readonly List<SolrServer> Running = new List<SolrServer>();

        private readonly Dictionary<string, SolrCore> _cores;
        private readonly HttpListener _listener = new HttpListener();

        public SolrServer(string address, string schemaFile, params string[] coreNames)
        {
            Address = address;
            var schema = new SolrSchema(schemaFile);
            _cores = coreNames.ToDictionary(name => name, name => new SolrCore(schema));
            _listener.Prefixes.Add(address);
            _listener.Start();
            new Thread(Listen) { IsBackground = true }.Start();
            lock (Running)
            {
                Running.Add(this);
            }
        }

        public string Address { get; }

        /// <summary>
        /// The core that a core URL (the server address and the core name) names.
        /// </summary>
        public static SolrCore GetCore(string coreUrl)
        {
            SolrServer server;
            lock (Running)
            {
                server = Running.FirstOrDefault(s => coreUrl.StartsWith(s.Address, StringComparison.OrdinalIgnoreCase));
            }
            if (server == null)
            {
                throw new WebException("No Solr server answers at " + coreUrl);
            }
            return server.GetCoreByName(coreUrl.Substring(server.Address.Length).Trim('/'));
        }

        public void Dispose()
        {
            lock (Running)
            {
                Running.Remove(this);
            }
            _listener.Close();
        }

        private SolrCore GetCoreByName(string name)
        {
            if (!_cores.TryGetValue(name, out var core))
            {
                throw new ArgumentException("No such core: " + name);
            }
            return core;
        }

        private void Listen()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = _listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                Answer(context);
            }
        }

        private void Answer(HttpListenerContext context)
        {
            var request = context.Request;
            var path = request.Url.AbsolutePath.Substring(new Uri(Address).AbsolutePath.Length).Trim('/');
            var status = HttpStatusCode.OK;
            var message = "OK";
            try
            {
                if (path == "admin/cores" && request.QueryString["action"] == "RELOAD")
                {
                    // RELOAD here only checks that the core exists and reloads nothing, unlike
                    // Solr, which reloads the core's configuration.
                    GetCoreByName(request.QueryString["core"]);
                }
                else if (path.EndsWith("/replication") && request.QueryString["command"] == "fetchindex")
                {
                    var masterUrl = request.QueryString["masterUrl"] ?? string.Empty;
                    var master = GetCore(masterUrl.Substring(0, masterUrl.LastIndexOf("/replication", StringComparison.Ordinal) + 1));
                    GetCoreByName(path.Substring(0, path.Length - "/replication".Length)).FetchIndex(master);
                }
                else
                {
                    status = HttpStatusCode.NotFound;
                    message = "Unknown request: " + request.Url.PathAndQuery;
                }
            }
            catch (Exception exception)
            {
                status = HttpStatusCode.BadRequest;
                message = exception.Message;
            }
            // The answer is a bare text message with the status code, not the JSON or XML response
            // body that Solr sends.
            var body = Encoding.UTF8.GetBytes(message);
            context.Response.StatusCode = (int)status;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }
    }
}
