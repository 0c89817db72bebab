/*
 * Storage contract that Cache delegates to; implementations decide how items are kept, keyed by
 * CacheItem.Id.
 */
using System.Collections.Generic;

namespace norvaLia.Net.Cache
{
    public interface ICachePersistens
    {
        void Add(CacheItem cacheItem);
        CacheItem Get(string id);
        IList<CacheItem> GetAll();
        IList<CacheItem> GetRegion(string region);
        void Remove(string id);
        void RemoveAll();
    }
}
