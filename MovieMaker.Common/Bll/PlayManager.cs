using System;
using System.Threading.Tasks;
using MovieMaker.Bll.Interfaces;
using MovieMaker.Communication;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using static MovieMaker.Models.Model.EnumType;

namespace MovieMaker.Bll
{
    /// <summary>
    /// Plays the timeline of one player port in the window with the given handle. The player
    /// draws; the frame and the status are followed here, at the profile's rate.
    /// </summary>
    public class PlayManager : IPlay
    {
        private readonly object m_lock = new object();
        private readonly EPort m_port;
        private readonly IPCContainer m_ipcContainer;
        private readonly ILog m_logger;
        private readonly int m_handle;
        private readonly string m_profile;
        private readonly int m_fps;
        /// <summary>
        /// Raised by every command that ends a running playback loop.
        /// </summary>
        private int m_playVersion;

        /// <summary>
        /// The profile ends with its frame rate: atsc_450p_25 plays 25 frames a second.
        /// </summary>
        public PlayManager(EPort port, IPCContainer ipcContainer, ILog logger, int handle, int width, int height, string profile)
        {
            m_port = port;
            m_ipcContainer = ipcContainer;
            m_logger = logger;
            m_handle = handle;
            m_profile = profile;
            m_fps = int.Parse(profile.Substring(profile.LastIndexOf('_') + 1));
            Status = PlayStatus.End;
        }

        public event EventHandler<PlayProgressInfo> OnPlayProgressChanged;
        public event EventHandler<PlayStatus> OnPlayStatusChanged;

        public PlayStatus Status { get; private set; }

        public int CurrentFrameNo { get; private set; }

        /// <summary>
        /// Asked of the player at every read, so it follows the clips added and deleted.
        /// </summary>
        public int TotalFrameNo
        {
            get
            {
                int total;
                int.TryParse(Send(MovieCommand.IPC_CMD_GET_TOTALFRAME, null), out total);
                return total;
            }
        }

        public void RePlay(int width, int height, int frameNo, bool play)
        {
            Send(MovieCommand.IPC_CMD_REPLAY, new { Handle = m_handle, Width = width, Height = height, Profile = m_profile, FrameNo = frameNo, Play = play });
            if (play)
            {
                StartPlayback(frameNo);
            }
            else
            {
                Halt(frameNo, PlayStatus.Pause);
            }
        }

        public void Play(int frameNo)
        {
            Send(MovieCommand.IPC_CMD_PLAY, new { FrameNo = frameNo });
            StartPlayback(frameNo);
        }

        public void Pause()
        {
            Send(MovieCommand.IPC_CMD_PAUSE, null);
            Halt(CurrentFrameNo, PlayStatus.Pause);
        }

        public void Stop()
        {
            Send(MovieCommand.IPC_CMD_STOP, null);
            Halt(0, PlayStatus.End);
        }

        public void Seek(int frameNo, MovieCommand seekCommand = MovieCommand.IPC_CMD_SEEK)
        {
            Send(seekCommand, new { FrameNo = frameNo });
            lock (m_lock)
            {
                CurrentFrameNo = frameNo;
            }
        }

        public void Next()
        {
            Seek(Math.Max(0, Math.Min(CurrentFrameNo + 1, TotalFrameNo)));
        }

        public void Back()
        {
            Seek(Math.Max(0, CurrentFrameNo - 1));
        }

        public void ResizeWin(int width, int height)
        {
            Send(MovieCommand.IPC_CMD_RESIZE, new { Width = width, Height = height });
        }

        private string Send(MovieCommand command, object content)
        {
            var reply = m_ipcContainer.Send(m_port, m_ipcContainer.BuildCommand(command, content), 1000 * 60);
            if (reply == null)
            {
                m_logger.Log(LogType.ERROR, "The player did not answer " + command, null);
            }
            return reply;
        }

        /// <summary>
        /// Ends a running playback at frameNo with the given status.
        /// </summary>
        private void Halt(int frameNo, PlayStatus status)
        {
            lock (m_lock)
            {
                m_playVersion++;
                CurrentFrameNo = frameNo;
            }
            SetStatus(status);
        }

        private void SetStatus(PlayStatus status)
        {
            if (Status == status)
            {
                return;
            }
            Status = status;
            OnPlayStatusChanged?.Invoke(this, status);
        }

        /// <summary>
        /// Advances one frame per tick on a worker thread until the last frame has been shown;
        /// then playback ends at frame 0. Events are raised outside the lock, since the dialog
        /// handles them synchronously on its UI thread.
        /// </summary>
        private void StartPlayback(int frameNo)
        {
            int version;
            lock (m_lock)
            {
                version = ++m_playVersion;
                CurrentFrameNo = frameNo;
            }
            SetStatus(PlayStatus.Play);
            Task.Run(async () =>
            {
                int total = TotalFrameNo;
                while (true)
                {
                    await Task.Delay(1000 / m_fps);
                    int current;
                    lock (m_lock)
                    {
                        if (version != m_playVersion)
                        {
                            return;
                        }
                        if (CurrentFrameNo >= total)
                        {
                            m_playVersion++;
                            CurrentFrameNo = 0;
                            break;
                        }
                        current = ++CurrentFrameNo;
                    }
                    OnPlayProgressChanged?.Invoke(this, new PlayProgressInfo { CurrentFrameNo = current, TotalFrameNo = total });
                }
                SetStatus(PlayStatus.End);
            });
        }
    }
}
