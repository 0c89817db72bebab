using System;

namespace norvaLia.Net.Cache
{
    /// <summary>
    /// Default cache policy, cache item will expire after the specified timespan from the current time.
    /// </summary>
    public class CachePolicy : ICachePolicy
    {
        /// <summary>
        /// Local time, compared with DateTime.Now by Cache.Flush.
        /// </summary>
        public DateTime Expiration { get; set; }

        ///<summary>
        /// Cache item is permanent, does not expire.
        ///</summary>
        public CachePolicy()
        {
            Expiration = DateTime.MaxValue;
        }

        public CachePolicy(DateTime expiration)
        {
            Expiration = expiration;
        }

        public void SetExpirationFromNow(TimeSpan timeSpan)
        {
            // Throws ArgumentOutOfRangeException if now plus the span passes DateTime.MaxValue.
            Expiration = DateTime.Now.Add(timeSpan);
        }
    }
}
