/*
 * Keeps the server address and wraps MAUI secure storage and a file cache folder under the
 * platform cache directory. Secrets are keyed by the SecureStorageItem name, and cached files by a
 * key joined onto ProgramCacheDirectory, which the constructor creates.
 */
using Microsoft.Maui.Storage;
using ProjectStoryBinMaker.Model;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace ProjectStoryBinMaker.Services
{
    public class AppDataService
    {
        /// <summary>
        /// Recomputed on each read, so later changes to ServerBaseUrl also change the hub address.
        /// </summary>
        public string ClientHubUrl => $"{ServerBaseUrl}/hub/client";
        public string ProgramCacheDirectory => Path.Join(FileSystem.CacheDirectory, "StoryMaker");

        public string ServerBaseUrl { get; set; } = "https://api.storyserver.example";

        public AppDataService()
        {
            // Creating the folder up front lets the caching methods call File.Create without a
            // missing-directory failure.
            if (Directory.Exists(ProgramCacheDirectory) == false) Directory.CreateDirectory(ProgramCacheDirectory);
        }

        public async Task SaveSecureString(SecureStorageItem item, string value)
        {
            // The key is the enum member's name, so renaming a member leaves values stored under
            // the old name unreachable.
            await SecureStorage.SetAsync(item.ToString(), value);
        }

        public async Task<string> GetSecureString(SecureStorageItem item)
        {
            return await SecureStorage.GetAsync(item.ToString());
        }

        public void ClearSecureString(SecureStorageItem item)
        {
            SecureStorage.Remove(item.ToString());
        }

        public bool CacheExists(string CacheKey)
        {
            string path = Path.Join(ProgramCacheDirectory, CacheKey);
            return File.Exists(path);
        }

        public async Task CacheStreamAsync(string CacheKey, Stream Stream)
        {
            string path = Path.Join(ProgramCacheDirectory, CacheKey);
            // File.Create truncates an existing file, so caching under the same key overwrites the
            // earlier entry; copying starts at the source stream's current position.
            using (var fileStream = File.Create(path))
            {
                await Stream.CopyToAsync(fileStream);
            }
        }

        public void CacheStream(string CacheKey, Stream Stream)
        {
            string path = Path.Join(ProgramCacheDirectory, CacheKey);
            using (var fileStream = File.Create(path))
            {
                Stream.CopyTo(fileStream);
            }
        }

        /// <summary>
        /// Returns the path whether or not the file exists; check CacheExists first when that
        /// matters.
        /// </summary>
        public string GetCachedFilePath(string CacheKey)
        {
            return Path.Join(ProgramCacheDirectory, CacheKey);
        }

        public Stream GetCachedStream(string CacheKey)
        {
            // Returns null for a missing file; otherwise the caller owns the opened stream and
            // must dispose it.
            string path = Path.Join(ProgramCacheDirectory, CacheKey);
            if (File.Exists(path))
            {
                return File.OpenRead(path);
            }
            return null;
        }
    }
}
