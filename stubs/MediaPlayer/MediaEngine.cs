// Stand-in for the editor's media player engine, the process at the other end of IPCContainer.
// Per port it keeps a timeline of tracks and clips that the commands change, saves and opens it
// as a project file, and writes snapshots through ffmpeg. It renders nothing into the window
// handle that RePlay names: the player commands are only answered.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using MovieMaker.Common.Utls;
using MovieMaker.Communication;
using MovieMaker.Models.JsonModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MovieMaker.Stubs.MediaPlayer
{
    public class Track
    {
        public string ID { get; set; }
        public List<AddClipContent> Clips { get; set; } = new List<AddClipContent>();
    }

    public class MediaEngine
    {
        private readonly object m_lock = new object();
        private List<Track> m_tracks = new List<Track>();

        public static void Main()
        {
            foreach (EPort port in Enum.GetValues(typeof(EPort)))
            {
                Start(port);
                Console.WriteLine("Serving " + IPCContainer.PipeName(port));
            }
            Task.Delay(-1).Wait();
        }

        /// <summary>
        /// Serves the pipe of port on worker threads, one connection per command.
        /// </summary>
        public static void Start(EPort port)
        {
            var engine = new MediaEngine();
            Task.Run(async () =>
            {
                while (true)
                {
                    var pipe = new NamedPipeServerStream(IPCContainer.PipeName(port), PipeDirection.InOut,
                        NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    await pipe.WaitForConnectionAsync();
                    _ = Task.Run(() => engine.Serve(pipe));
                }
            });
        }

        private void Serve(NamedPipeServerStream pipe)
        {
            using (pipe)
            {
                var line = new StreamReader(pipe).ReadLine();
                var command = JsonConvert.DeserializeObject<CommandModel>(line);
                var writer = new StreamWriter(pipe);
                writer.WriteLine(Execute(command.Command, command.Content as JToken));
                writer.Flush();
            }
        }

        private string Execute(MovieCommand command, JToken content)
        {
            try
            {
                if (command == MovieCommand.Snapshot)
                {
                    return Snapshot(content.ToObject<SnapPicContent>());
                }
                lock (m_lock)
                {
                    return Change(command, content);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(command + " failed: " + ex.Message);
                return "false";
            }
        }

        private string Change(MovieCommand command, JToken content)
        {
            switch (command)
            {
                case MovieCommand.IPC_CMD_MULTACTION:
                    var results = content.Select(a => Change(a["Command"].ToObject<MovieCommand>(), a["Content"])).ToList();
                    return results.All(r => r == "true") ? "true" : "false";
                case MovieCommand.IPC_CMD_FULLSPLIT_CLEANTRACK:
                case MovieCommand.IPC_CMD_FULLSPLIT_IDLE:
                    m_tracks.Clear();
                    break;
                case MovieCommand.IPC_CMD_FULLSPLIT_ADDTRACK:
                    m_tracks.Add(new Track { ID = content.ToObject<AddTrackContent>().TrackID });
                    break;
                case MovieCommand.IPC_CMD_ADD_CLIP:
                    var clip = content.ToObject<AddClipContent>();
                    var clips = GetTrack(clip.TrackID).Clips;
                    clips.Insert(Math.Min(clip.Index, clips.Count), clip);
                    break;
                case MovieCommand.IPC_CMD_FULLSPLIT_ALERT_CLIP:
                    var alert = content.ToObject<AlertClip>();
                    clips = GetTrack(alert.TrackID).Clips;
                    var altered = clips[alert.IndexOld];
                    altered.In = alert.In;
                    altered.Out = alert.Out;
                    clips.RemoveAt(alert.IndexOld);
                    clips.Insert(alert.Index, altered);
                    break;
                case MovieCommand.IPC_CMD_DELETE_CLIP:
                    var delete = content.ToObject<DeleteClipContent>();
                    GetTrack(delete.TrackID).Clips.RemoveAt(delete.Index);
                    break;
                case MovieCommand.IPC_CMD_DELETE_ALL_CLIP:
                    GetTrack(content.ToObject<DeleteAllClip>().TrackID).Clips.Clear();
                    break;
                case MovieCommand.IPC_CMD_FULLSPLIT_SAVEPROJ:
                    using (var file = File.Create(content.ToObject<ProjectContent>().FileName))
                    {
                        new XmlSerializer(typeof(List<Track>)).Serialize(file, m_tracks);
                    }
                    break;
                case MovieCommand.IPC_CMD_FULLSPLIT_OPENPROJ:
                    using (var file = File.OpenRead(content.ToObject<ProjectContent>().FileName))
                    {
                        m_tracks = (List<Track>)new XmlSerializer(typeof(List<Track>)).Deserialize(file);
                    }
                    break;
                case MovieCommand.IPC_CMD_GET_TOTALFRAME:
                    // The number of the timeline's last frame: the longest track's frames - 1.
                    int total = m_tracks.Select(t => t.Clips.Sum(c => int.Parse(c.Out) - int.Parse(c.In) + 1)).DefaultIfEmpty(0).Max();
                    return (total - 1).ToString();
            }
            return "true";
        }

        private Track GetTrack(string id)
        {
            var track = m_tracks.FirstOrDefault(t => t.ID == id);
            if (track == null)
            {
                track = new Track { ID = id };
                m_tracks.Add(track);
            }
            return track;
        }

        private static string Snapshot(SnapPicContent snap)
        {
            File.Delete(snap.OutFile);
            new FfmpegUtl().GetImgsFromVideo(snap.FileName, snap.OutFile, snap.Position, snap.Width + "*" + snap.Height);
            return File.Exists(snap.OutFile) ? "true" : "false";
        }
    }
}
