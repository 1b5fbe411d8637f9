using System;
using System.IO;

namespace MovieMaker.Common.Utls
{
    public static class PathUtils
    {
        /// <summary>
        /// The program's folder.
        /// </summary>
        public static string AppPath
        {
            get { return AppDomain.CurrentDomain.BaseDirectory; }
        }

        public static string CachePath
        {
            get { return Directory.CreateDirectory(Path.Combine(AppPath, "Cache")).FullName; }
        }

        /// <summary>
        /// Where the player's temporary project files are kept.
        /// </summary>
        public static string TempFilesCachPath
        {
            get { return Directory.CreateDirectory(Path.Combine(AppPath, "TempFiles")).FullName; }
        }
    }
}
