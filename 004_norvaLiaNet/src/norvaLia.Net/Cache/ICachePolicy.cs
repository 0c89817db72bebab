/*
 * Expiration contract that Cache.Flush reads to decide which items to drop.
 */
using System;

namespace norvaLia.Net.Cache
{
    public interface ICachePolicy
    {
        DateTime Expiration { get; set; }
        void SetExpirationFromNow(TimeSpan timeSpan);
    }
}
