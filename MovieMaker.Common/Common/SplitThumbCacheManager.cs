using System.Collections.Concurrent;
using System.IO;

namespace MovieMaker.Common.Utls
{
    /// <summary>
    /// Thumbnail files of the split track, by key.
    /// </summary>
    public static class SplitThumbCacheManager
    {
        private static readonly ConcurrentDictionary<string, string> m_cache = new ConcurrentDictionary<string, string>();

        public static string CacheFolder
        {
            get { return Directory.CreateDirectory(Path.Combine(PathUtils.CachePath, "SplitThumbCache")).FullName; }
        }

        /// <summary>
        /// The path kept for key, or null when there is none or its file is gone.
        /// </summary>
        public static string GetCache(string key)
        {
            string path;
            if (m_cache.TryGetValue(key, out path) && File.Exists(path))
            {
                return path;
            }
            return null;
        }

        public static void Add(string key, string path)
        {
            m_cache[key] = path;
        }

        public static void Remove(string key)
        {
            string path;
            m_cache.TryRemove(key, out path);
        }
    }
}
