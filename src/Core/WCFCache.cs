/*
 * Exposes the process-wide MemoryCache.Default through one shared instance, so every caller sees
 * the same entries.
 */
using System;
using System.Runtime.Caching;

namespace Core
{
    public class WCFCache
    {
        private static readonly WCFCache current = new WCFCache();

        public static WCFCache Current
        {
            get { return current; }
        }

        /// <summary>
        /// A missing or expired key reads as null.
        /// </summary>
        public object this[string key]
        {
            get { return MemoryCache.Default.Get(key); }
        }

        public void Insert(string key, object value, TimeSpan duration, bool sliding)
        {
            CacheItemPolicy policy = new CacheItemPolicy();
            // A sliding duration restarts on each read; otherwise the entry expires at a fixed
            // time after insertion. Set replaces an existing key.
            if (sliding) policy.SlidingExpiration = duration;
            else policy.AbsoluteExpiration = DateTimeOffset.Now.Add(duration);
            MemoryCache.Default.Set(key, value, policy);
        }
    }
}
