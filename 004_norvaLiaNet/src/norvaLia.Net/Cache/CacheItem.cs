/*
 * Record for one cache entry: id, optional region, the stored object, its modified date and its
 * expiration policy.
 */
using System;

namespace norvaLia.Net.Cache
{
    public class CacheItem
    {
        public string Id { get; set; }      
        public string Region { get; set; }
        public object Item { get; set; }
        public DateTime ModifiedDate { get; set; }
        public ICachePolicy CachePolicy { get; set; }

        public CacheItem(string id, object item, string region = null, ICachePolicy cachePolicy = null, DateTime? modifieDateTime = null)
        {
            Id = id;            
            Item = item;
            Region = region;
            // A missing policy becomes a default CachePolicy, which expires at DateTime.MaxValue,
            // so Flush never drops the entry.
            CachePolicy = cachePolicy ?? new CachePolicy();
        }
    }
}
