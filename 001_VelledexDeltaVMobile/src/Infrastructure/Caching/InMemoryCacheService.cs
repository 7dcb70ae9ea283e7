using Microsoft.Extensions.Caching.Memory;
using System;
using System.Collections.Generic;

namespace Velledex.DeltaVMobile.Infrastructure.Caching
{
    // In-memory cache operations wrap all logic in memory and will return items currently stored in memory
    public class InMemoryCacheService : ICacheService
    {
        private const int DEFAULT_CACHE_PERIOD_IN_MINUTES = 5;

        // Use default memory cache options
        public InMemoryCacheService()
        {
            _cache = new MemoryCache(new MemoryCacheOptions());            
        }

        private MemoryCache _cache;
        
        /// <summary>
        /// Returns the cached item when one is stored under the key; otherwise calls the operation
        /// and stores its result in the cache for the given period.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="operation"></param>
        /// <param name="periodInMinutes"></param>
        /// <returns></returns>
        public T PassThruCache<T>(string cacheKey, Func<T> operation, int periodInMinutes = DEFAULT_CACHE_PERIOD_IN_MINUTES)
        {
            // The operation runs only when nothing is stored under the key yet.
            if (_cache.TryGetValue(cacheKey, out T cached))
                return cached;

            var result = operation();

            // Null results are not cached.
            if (result == null)
                return default(T);

            _cache.Set(cacheKey, result, new TimeSpan(0, periodInMinutes, 0));

            return result;
        }

        /// <summary>
        /// Checks for cached item, if not found will return default value for type specified. e.g. null, 0, etc.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <returns></returns>
        public T ReadFromCacheDirectly<T>(string cacheKey)
        {
            if(!_cache.TryGetValue(cacheKey, out T value))            
                return default(T);

            return value;
        }

        /// <summary>
        /// Checks for cached, if not found, will return supplied default value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public T ReadFromCacheDirectly<T>(string cacheKey, T defaultValue)
        {
            if (!_cache.TryGetValue(cacheKey, out T value))
                return defaultValue;

            return value;
        }

        /// <summary>
        /// Removes cached item if it exists. Does nothing if not found.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="cacheKey"></param>
        public void RemoveFromCacheDirectly<T>(string cacheKey)
        {
            // Removal only goes ahead when the stored value can be read as T.
            if (!_cache.TryGetValue(cacheKey, out T value))
                return;
                       
            _cache.Remove(cacheKey);
        }

        // should be called when updates to data cached are made directly
        public void ClearCache()
        {
            // The cache is replaced rather than emptied, so an empty cache is left as it is.
            if (_cache.Count == 0)
                return;

            _cache.Dispose();

            _cache = new MemoryCache(new MemoryCacheOptions());            
        }      
        
        public int GetCount() => _cache.Count;
    }
}
