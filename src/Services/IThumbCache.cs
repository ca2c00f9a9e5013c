/*
 * Declares a string-keyed byte-array store: TryGet reports whether a key is present, and Set takes
 * an optional sliding TimeSpan.
 */
using System;

namespace ProjectStoryBinMaker.Services;

public interface IThumbCache
{
    bool TryGet(string key, out byte[] bytes);
    void Set(string key, byte[] bytes, TimeSpan? sliding = null);
}
