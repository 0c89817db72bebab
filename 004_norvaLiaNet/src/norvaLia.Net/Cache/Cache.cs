/*
 * Key-value cache that stamps each entry with a modified date and an expiration policy, then
 * passes storage to a pluggable ICachePersistens backend, which defaults to an in-memory
 * dictionary. Reads do not check expiration, so expired entries stay visible until Flush removes
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace norvaLia.Net.Cache
{
    public class Cache : ICache
    {   
        private ICachePersistens Persistens { get; set; }

        public Cache(ICachePersistens persistens = null)
        {
            Persistens = persistens;
            if(persistens == null)
                Persistens = new InMemoryCachePersistens();
        }

        public void Add(string id, object item, string region = null, ICachePolicy cachePolicy = null, DateTime? modified = null)
        {
            var cacheItem = new CacheItem(id, item, region, cachePolicy);
            // Without a modified value, the entry's ModifiedDate is the local current time.
            if(!modified.HasValue)
                cacheItem.ModifiedDate = DateTime.Now;
            else
                cacheItem.ModifiedDate = modified.Value;

            Persistens.Add(cacheItem);
        }

        public object Get(string id)
        {
            var cacheItem = Persistens.Get(id);

            if (cacheItem == null)
                return null;

            return cacheItem.Item;
        }

        public T Get<T>(string id)
        {
            // A miss returns null, so for a value type T the cast throws NullReferenceException. A
            // stored object of another type throws InvalidCastException.
            return (T) Get(id);
        }

        public IList<object> GetRegion(string region)
        {
            return Persistens.GetRegion(region).Select(s => s.Item).ToList();
        }

        public void Flush()
        {
            // The expired items are copied to a list first, so removing them does not disturb the
            // enumeration. Entries with the default policy expire at DateTime.MaxValue and are
            // never flushed.
            var expiredItems = Persistens.GetAll()
                .Where(s => s.CachePolicy.Expiration < DateTime.Now).ToList();

            foreach (var item in expiredItems)
            {
                Persistens.Remove(item.Id);    
            }
        }

        public void Remove(string id)
        {
            Persistens.Remove(id);
        }

        public void RemoveAll()
        {
            Persistens.RemoveAll();
        }

        public int Count()
        {
            return Persistens.GetAll().Count;
        }
    }
}
