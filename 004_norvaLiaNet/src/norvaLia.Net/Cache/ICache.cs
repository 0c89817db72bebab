using System;
using System.Collections.Generic;

namespace norvaLia.Net.Cache
{
    /// <summary>
    /// Internal contract; Count on Cache is not part of it.
    /// </summary>
    internal interface ICache
    {
        /// <summary>
        /// Add an item to the cache
        /// </summary>
        /// <param name="id">Cache item identifiier</param>
        /// <param name="item">The object to store</param>
        /// <param name="region">Optional, region that this item belongs to, useful for invalidating whole regions</param>
        /// <param name="modified">Optional, defines the modified date for the cache item being stored</param>
        void Add(string id, object item, string region = null, ICachePolicy cachePolicy = null, DateTime? modified = null);

        /// <summary>
        /// Retrieve an item from the cache
        /// </summary>
        object Get(string id);

        /// <summary>
        /// Retrieves a cache item and returns it using a generic cast
        /// </summary>
        T Get<T>(string id);

        /// <summary>
        /// Retrieve a cache item that belongs to a particular region, returns a list of cache items that match the provided region name
        /// </summary>
        IList<object> GetRegion(string region);

        /// <summary>
        /// Flush removes expired cache items based on the cache policy stored against each cached item
        /// </summary>
        void Flush();

        /// <summary>
        /// Removes a cache item from the cache 
        /// </summary>
        void Remove(string id);

        /// <summary>
        /// Remove all cache items from the cache
        /// </summary>
        void RemoveAll();
    }
}
