/*
 * Declares a string-keyed cache whose PassThruCache takes an operation and a period defaulting to
 * five minutes, plus direct reads, removal, clearing and a count.
 */
using System;

namespace Velledex.DeltaVMobile.Infrastructure.Caching
{
    public interface ICacheService
    {
        T PassThruCache<T>(string cacheKey, Func<T> operation, int periodInMinutes = 5);
        T ReadFromCacheDirectly<T>(string cacheKey);
        T ReadFromCacheDirectly<T>(string cacheKey, T defaultValue);
        void RemoveFromCacheDirectly<T>(string cacheKey);
        void ClearCache();
        int GetCount();
    }
}
