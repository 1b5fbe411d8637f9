/*
 * Writes each entry as one timestamped line at the end of the log file.
 */
using System;
using System.IO;
using MovieMaker.Common.Utls;
using MovieMaker.LogFactory.ITF;

namespace MovieMaker.LogFactory
{
    /// <summary>
    /// Appends to MovieMaker.log in the program's folder.
    /// </summary>
    public class Logger : ILog
    {
        private readonly object m_lock = new object();

        public void Log(LogType type, string message, Exception ex)
        {
            // The lock keeps lines written by threads that share one Logger from interleaving;
            // separate instances don't share it.
            lock (m_lock)
            {
                // AppendAllText opens and closes the file on every call and creates it if it is
                // missing.
                File.AppendAllText(Path.Combine(PathUtils.AppPath, "MovieMaker.log"),
                    $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} {type} {message} {ex}{Environment.NewLine}");
            }
        }
    }
}
