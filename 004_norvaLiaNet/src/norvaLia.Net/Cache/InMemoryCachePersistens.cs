/*
 * Dictionary-backed store that Cache uses when no backend is given. One private lock object
 * serializes every operation.
 */
using System.Collections.Generic;
using System.Linq;

namespace norvaLia.Net.Cache
{
    internal class InMemoryCachePersistens : ICachePersistens
    {
        private Dictionary<string, CacheItem> Storage { get; set; }
        private object Mutex { get; set; }

        public InMemoryCachePersistens()
        {
            Storage = new Dictionary<string, CacheItem>();
            Mutex = new object();
        }

        public void Add(CacheItem cacheItem)
        {
            lock (Mutex)
            {
                // The indexer replaces an existing entry with the same id instead of throwing, so
                // adding an id again overwrites the earlier entry.
                Storage[cacheItem.Id] = cacheItem;
            }
        }

        public CacheItem Get(string id)
        {
            lock (Mutex)
            {
                if (Storage.ContainsKey(id))
                    return Storage[id];
            }

            // A missing id yields null, which Cache.Get passes on as a null result.
            return null;
        }

        public IList<CacheItem> GetAll()
        {
            lock (Mutex)
            {
                // Builds a new list under the lock, so callers can enumerate it or remove items
                // afterwards without holding the lock.
                return Storage.Select(s => s.Value).ToList();
            }
        }

        public IList<CacheItem> GetRegion(string region)
        {
            lock (Mutex)
            {
                // Regions compare by string equality, so a null region matches every item that was
                // added without one.
                return Storage.Where(s => s.Value.Region == region).Select(s => s.Value).ToList();
            }
        }

        public void Remove(string id)
        {
            lock (Mutex)
            {
                Storage.Remove(id);
            }
        }

        public void RemoveAll()
        {
            lock (Mutex)
            {
                Storage.Clear();
            }
        }
    }
}
