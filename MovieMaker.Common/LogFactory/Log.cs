/*
 * Declares the log levels and the logging contract that Logger implements.
 */
using System;

namespace MovieMaker.LogFactory
{
    public enum LogType
    {
        DEBUG,
        INFO,
        ERROR,
    }
}

namespace MovieMaker.LogFactory.ITF
{
    public interface ILog
    {
        void Log(LogType type, string message, Exception ex);
    }
}
