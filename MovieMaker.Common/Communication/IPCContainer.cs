using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using MovieMaker.Communication.ITF;
using Newtonsoft.Json;

namespace MovieMaker.Communication
{
    /// <summary>
    /// Sends commands to the media player processes: one JSON line over the pipe of the port, one
    /// line of reply.
    /// </summary>
    public class IPCContainer
    {
        public static string PipeName(EPort port)
        {
            return "MovieMaker." + port;
        }

        public CommandModel BuildCommand(MovieCommand command, object content, bool isSync = false)
        {
            return new CommandModel
            {
                Command = command,
                Content = content,
                IsSync = isSync,
            };
        }

        /// <summary>
        /// The actions are carried out in their order.
        /// </summary>
        public CommandModel BuildMultActionCommand(List<IAction> actions)
        {
            return BuildCommand(MovieCommand.IPC_CMD_MULTACTION, actions);
        }

        /// <summary>
        /// The player's reply, or null when nothing answers within timeout ms.
        /// </summary>
        public string Send(EPort port, CommandModel command, int timeout)
        {
            var watch = Stopwatch.StartNew();
            try
            {
                using (var pipe = new NamedPipeClientStream(".", PipeName(port), PipeDirection.InOut, PipeOptions.Asynchronous))
                {
                    pipe.Connect(timeout);
                    var writer = new StreamWriter(pipe);
                    writer.WriteLine(JsonConvert.SerializeObject(command));
                    writer.Flush();
                    var reply = new StreamReader(pipe).ReadLineAsync();
                    return reply.Wait(Math.Max(0, timeout - (int)watch.ElapsedMilliseconds)) ? reply.Result : null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public static class ReplyExtensions
    {
        public static bool ToBoolean(this string reply)
        {
            return string.Equals(reply, "true", StringComparison.OrdinalIgnoreCase);
        }
    }
}
