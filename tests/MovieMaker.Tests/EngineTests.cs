using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using MovieMaker.Bll;
using MovieMaker.Bll.Services;
using MovieMaker.Common.Utls;
using MovieMaker.Communication;
using MovieMaker.Communication.ITF;
using MovieMaker.Models;
using MovieMaker.Models.JsonModels;
using MovieMaker.Stubs.MediaPlayer;
using Xunit;
using static MovieMaker.Models.Model.EnumType;

namespace MovieMaker.Tests
{
    /// <summary>
    /// The module's engine side against the stand-in, on a video of 20 frames made by ffmpeg.
    /// </summary>
    public class EngineTests
    {
        private static readonly string Video = Path.Combine(PathUtils.CachePath, "clip20.mp4");
        private readonly IPCContainer m_ipc = new IPCContainer();
        private readonly PlayManager m_player;

        /// <summary>
        /// Runs once for all tests: it serves both ports and builds the 20-frame video, which needs
        /// ffmpeg on the PATH.
        /// </summary>
        static EngineTests()
        {
            MediaEngine.Start(EPort.MAIN_WINDOW);
            MediaEngine.Start(EPort.PART_MEDIAPLAYER);
            // 20 frames at 25 per second, numbered 0..19.
            Process.Start("ffmpeg", $"-nostdin -loglevel error -y -f lavfi -i testsrc=size=64x48:rate=25 -frames:v 20 -pix_fmt yuv420p \"{Video}\"").WaitForExit();
        }

        /// <summary>
        /// xUnit builds a new instance per test, but the engine behind each port keeps its state,
        /// so every test starts by cleaning the track.
        /// </summary>
        public EngineTests()
        {
            m_player = new PlayManager(EPort.MAIN_WINDOW, m_ipc, null, 0, 320, 240, "atsc_450p_25");
            // What the dialog sends when it opens on frames 0..19.
            var open = new List<IAction>
            {
                new JsonActionBase(MovieCommand.IPC_CMD_FULLSPLIT_CLEANTRACK),
                new JsonActionBase(MovieCommand.IPC_CMD_FULLSPLIT_ADDTRACK, new AddTrackContent(TrackType.Video, "Track0", true)),
                new JsonActionBase(MovieCommand.IPC_CMD_ADD_CLIP, Clip(0, 19, 0)),
            };
            // All actions of a multi-action must succeed for the reply to be true.
            Assert.True(m_ipc.Send(EPort.MAIN_WINDOW, m_ipc.BuildMultActionCommand(open), 5000).ToBoolean());
            // Passing play false leaves the player paused on frame 0.
            m_player.RePlay(320, 240, 0, false);
        }

        /// <summary>
        /// In and Out are inclusive frame numbers as text: 0..19 is 20 frames.
        /// </summary>
        private static AddClipContent Clip(int inFrame, int outFrame, int index)
        {
            return new AddClipContent
            {
                In = inFrame.ToString(),
                Out = outFrame.ToString(),
                Index = index,
                Resource = Video,
                TrackID = "Track0",
                RawModel = new MaterialModel { PreviewPath = Video },
            };
        }

        private bool Send(MovieCommand command, object content)
        {
            return m_ipc.Send(EPort.MAIN_WINDOW, m_ipc.BuildCommand(command, content), 5000).ToBoolean();
        }

        [Fact]
        public void OpeningAClipOfTwentyFramesEndsAtFrameNineteenUntilIdle()
        {
            Assert.Equal(19, m_player.TotalFrameNo);
            Assert.Equal(PlayStatus.Pause, m_player.Status);
            Assert.True(Send(MovieCommand.IPC_CMD_FULLSPLIT_IDLE, null));
            // IDLE clears every track, and an empty timeline gives 0 frames, so this is -1.
            Assert.Equal(-1, m_player.TotalFrameNo);
        }

        [Fact]
        public void CutKeepsTheLengthAndDeletingASegmentShortensIt()
        {
            // 0..7 (8 frames) plus 8..19 (12 frames) is still 20 frames, so the total stays 19.
            // Deleting the first clip leaves 12 frames, giving 11.
            var cut = new List<IAction>
            {
                new JsonActionBase(MovieCommand.IPC_CMD_FULLSPLIT_ALERT_CLIP,
                    new AlertClip { Index = 0, IndexOld = 0, In = "0", Out = "7", TrackID = "Track0" }),
                new JsonActionBase(MovieCommand.IPC_CMD_ADD_CLIP, Clip(8, 19, 1)),
            };
            Assert.True(m_ipc.Send(EPort.MAIN_WINDOW, m_ipc.BuildMultActionCommand(cut), 5000).ToBoolean());
            Assert.Equal(19, m_player.TotalFrameNo);

            Assert.True(Send(MovieCommand.IPC_CMD_DELETE_CLIP, new DeleteClipContent { Index = 0, TrackID = "Track0" }));
            Assert.Equal(11, m_player.TotalFrameNo);
        }

        [Fact]
        public void ASavedProjectOpensWithItsClips()
        {
            string project = Path.Combine(PathUtils.TempFilesCachPath, "Split.xml");
            Assert.True(Send(MovieCommand.IPC_CMD_FULLSPLIT_SAVEPROJ, new ProjectContent { FileName = project }));
            Assert.True(Send(MovieCommand.IPC_CMD_DELETE_ALL_CLIP, new DeleteAllClip { TrackID = "Track0" }));
            // The track is still there with no clips, which counts as an empty timeline.
            Assert.Equal(-1, m_player.TotalFrameNo);

            Assert.True(Send(MovieCommand.IPC_CMD_FULLSPLIT_OPENPROJ, new ProjectContent { FileName = project }));
            Assert.Equal(19, m_player.TotalFrameNo);
            // Opening a missing file throws inside the engine, which replies false.
            Assert.False(Send(MovieCommand.IPC_CMD_FULLSPLIT_OPENPROJ, new ProjectContent { FileName = project + ".missing" }));
        }

        [Fact]
        public void PlayRunsToTheEndAndStopsAtFrameZero()
        {
            var statuses = new List<PlayStatus>();
            var frames = new List<int>();
            var ended = new ManualResetEventSlim();
            m_player.OnPlayProgressChanged += (s, e) => frames.Add(e.CurrentFrameNo);
            m_player.OnPlayStatusChanged += (s, e) =>
            {
                statuses.Add(e);
                if (e == PlayStatus.End)
                {
                    ended.Set();
                }
            };
            m_player.Play(10);
            Assert.True(ended.Wait(5000));
            Assert.Equal(new[] { PlayStatus.Play, PlayStatus.End }, statuses);
            // Play(10) reports frames 11..19, nine in all, then End, after which the player rests
            // on frame 0.
            Assert.Equal(Enumerable.Range(11, 9), frames);
            Assert.Equal(0, m_player.CurrentFrameNo);
        }

        [Fact]
        public void StepsStayInsideTheTimeline()
        {
            // Next at the last frame and Back at frame 0 both stay put.
            m_player.Seek(19);
            m_player.Next();
            Assert.Equal(19, m_player.CurrentFrameNo);
            m_player.Seek(0);
            m_player.Back();
            Assert.Equal(0, m_player.CurrentFrameNo);
        }

        [Fact]
        public void SendReturnsNullWithinItsTimeoutWhenNothingListens()
        {
            var watch = Stopwatch.StartNew();
            // No pipe serves port 99, so Send gives up after its 500 ms and returns null, which
            // reads as false.
            string reply = m_ipc.Send((EPort)99, m_ipc.BuildCommand(MovieCommand.IPC_CMD_FULLSPLIT_IDLE, null), 500);
            Assert.Null(reply);
            Assert.False(reply.ToBoolean());
            // The upper bound leaves slack over the 500 ms timeout.
            Assert.InRange(watch.ElapsedMilliseconds, 0, 2000);
        }

        [Fact]
        public void GetPicsWritesThePicturesOfTheAskedPositionsInOrder()
        {
            // The positions are deliberately out of order, and the keys must come back in the
            // order asked.
            var pics = new CutPictureService(m_ipc, EPort.PART_MEDIAPLAYER, null).GetPics("clip", Video, new List<int> { 15, 3, 9 }, 32, 24);
            Assert.Equal(new[] { 15, 3, 9 }, pics.Keys);
            Assert.All(pics.Values, path => Assert.True(File.Exists(path)));
        }
    }
}
