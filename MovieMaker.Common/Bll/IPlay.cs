/*
 * Declares control of a player's timeline and the progress and status events that come with it;
 * PlayManager implements it by sending commands to the player and counting frames itself.
 */
using System;
using MovieMaker.Communication;
using static MovieMaker.Models.Model.EnumType;

namespace MovieMaker.Bll.Interfaces
{
    /// <summary>
    /// PlayManager raises it once for each frame it advances during playback.
    /// </summary>
    public class PlayProgressInfo : EventArgs
    {
        public int CurrentFrameNo { get; set; }
        public int TotalFrameNo { get; set; }
    }

    /// <summary>
    /// Playback of one player's timeline; TotalFrameNo is the number of its last frame.
    /// </summary>
    public interface IPlay
    {
        event EventHandler<PlayProgressInfo> OnPlayProgressChanged;
        event EventHandler<PlayStatus> OnPlayStatusChanged;
        PlayStatus Status { get; }
        int CurrentFrameNo { get; }
        int TotalFrameNo { get; }
        void RePlay(int width, int height, int frameNo, bool play);
        void Play(int frameNo);
        void Pause();
        void Stop();
        /// <summary>
        /// seekCommand lets a caller send a command other than IPC_CMD_SEEK with the same FrameNo
        /// content.
        /// </summary>
        void Seek(int frameNo, MovieCommand seekCommand = MovieCommand.IPC_CMD_SEEK);
        void Next();
        void Back();
        void ResizeWin(int width, int height);
    }
}
