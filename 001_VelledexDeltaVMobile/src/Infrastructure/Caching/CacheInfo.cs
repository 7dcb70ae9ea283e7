/*
 * Holds a cache duration, five minutes by default, and a begin time.
 */
using System;

namespace Velledex.DeltaVMobile.Infrastructure.Caching
{
    public class CacheInfo
    {
        public int CacheDurationInMinutes { get; set; } = 5;

        public DateTime CacheBeginTime { get; set; }
    }
}
