using System;
using System.Collections.Generic;
using MovieMaker.Communication.ITF;

namespace MovieMaker.Communication
{
    /// <summary>
    /// Sends commands to the media player processes.
    /// </summary>
    public class IPCContainer
    {
        public CommandModel BuildCommand(MovieCommand command, object content, bool isSync = false)
        {
            throw new NotImplementedException();
        }

        public CommandModel BuildMultActionCommand(List<IAction> actions)
        {
            throw new NotImplementedException();
        }

        public string Send(EPort port, CommandModel command, int timeout)
        {
            throw new NotImplementedException();
        }
    }

    public static class ReplyExtensions
    {
        public static bool ToBoolean(this string reply)
        {
            throw new NotImplementedException();
        }
    }
}
