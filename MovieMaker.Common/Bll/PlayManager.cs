using System;
using MovieMaker.Bll.Interfaces;
using MovieMaker.Communication;
using MovieMaker.LogFactory.ITF;
using static MovieMaker.Models.Model.EnumType;

namespace MovieMaker.Bll
{
    /// <summary>
    /// Plays the timeline of one player port in the window with the given handle.
    /// </summary>
    public class PlayManager : IPlay
    {
        public PlayManager(EPort port, IPCContainer ipcContainer, ILog logger, int handle, int width, int height, string profile)
        {
            throw new NotImplementedException();
        }

        public event EventHandler<PlayProgressInfo> OnPlayProgressChanged;
        public event EventHandler<PlayStatus> OnPlayStatusChanged;

        public PlayStatus Status { get; private set; }
        public int CurrentFrameNo { get; private set; }
        public int TotalFrameNo
        {
            get { throw new NotImplementedException(); }
        }

        public void RePlay(int width, int height, int frameNo, bool play) { throw new NotImplementedException(); }
        public void Play(int frameNo) { throw new NotImplementedException(); }
        public void Pause() { throw new NotImplementedException(); }
        public void Stop() { throw new NotImplementedException(); }
        public void Seek(int frameNo, MovieCommand seekCommand = MovieCommand.IPC_CMD_SEEK) { throw new NotImplementedException(); }
        public void Next() { throw new NotImplementedException(); }
        public void Back() { throw new NotImplementedException(); }
        public void ResizeWin(int width, int height) { throw new NotImplementedException(); }
    }
}
