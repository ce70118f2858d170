/*
 * Hands out one shared SolrNet operations object per document type T, setting SolrNet up on the
 * first request and reusing it afterwards; the lock keeps concurrent first calls from initialising
 * twice.
 */
using SolrNet;
using SolrNet.Impl;
using CommonServiceLocator;
using VELTARIX.OPEN.SearchServices.Interfaces;

namespace VELTARIX.OPEN.SearchServices.DataContext
{
    public static class SolrDatacontextFactory<T> where T :ISolrDocument, new()
    {
        private static ISolrOperations<T> _solrOperations;
        private static readonly object _initialisationLock = new object();
        public static ISolrOperations<T> GetDataContext(string solrCoreUrl)
        {
            lock (_initialisationLock)
            {
                // Only the URL from the first call for a given T is used; URLs passed on later
                // calls are ignored.
                if (_solrOperations == null)
                {
                    Startup.Init<T>(new SolrConnection(solrCoreUrl)
                    {
                        Timeout = 60000
                    });

                    _solrOperations = ServiceLocator.Current.GetInstance<ISolrOperations<T>>();

                }

                return _solrOperations;
            }
        }
    }
}
