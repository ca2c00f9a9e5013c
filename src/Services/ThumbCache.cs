/*
 * Stores thumbnail byte arrays in an injected in-memory cache, keyed by string.
 */
using Microsoft.Extensions.Caching.Memory;

namespace ProjectStoryBinMaker.Services;

/* does not persist across reboots */
public sealed class ThumbCache : IThumbCache
{
    private readonly IMemoryCache _cache;
    public ThumbCache(IMemoryCache cache) => _cache = cache;

    public bool TryGet(string key, out byte[] bytes) =>
        _cache.TryGetValue(key, out bytes);

    public void Set(string key, byte[] bytes, TimeSpan? sliding = null)
    {
        // Each entry's size is its byte count, so a cache configured with a SizeLimit evicts by
        // total bytes; without a sliding time, an entry stays until it is evicted.
        var opts = new MemoryCacheEntryOptions()
                        .SetSize(bytes.Length)
                        .SetPriority(CacheItemPriority.Normal);
        if (sliding is not null) opts.SetSlidingExpiration(sliding.Value);
        _cache.Set(key, bytes, opts);
    }
}
