/*
 * Asks the player on the given port for one picture per frame position, each written as a bitmap
 * into the split thumbnail cache folder, and returns the paths the player confirmed. Each position
 * is its own synchronous Snapshot command that may wait up to a minute, so the positions are
 * handled one after another.
 */
using System.Collections.Generic;
using System.IO;
using MovieMaker.Common.Utls;
using MovieMaker.Communication;
using MovieMaker.LogFactory;
using MovieMaker.LogFactory.ITF;
using MovieMaker.Models.JsonModels;

namespace MovieMaker.Bll.Services
{
    /// <summary>
    /// Has the player write pictures of a clip's frames into the split thumbnail cache.
    /// </summary>
    public class CutPictureService
    {
        private readonly IPCContainer m_ipcContainer;
        private readonly EPort m_port;
        private readonly ILog m_logger;

        public CutPictureService(IPCContainer ipcContainer, EPort port, ILog logger)
        {
            m_ipcContainer = ipcContainer;
            m_port = port;
            m_logger = logger;
        }

        /// <summary>
        /// Position to picture path, for the pictures that were written, in the order asked.
        /// </summary>
        public Dictionary<int, string> GetPics(string clipId, string resource, List<int> positions, int width, int height)
        {
            var pics = new Dictionary<int, string>();
            foreach (var position in positions)
            {
                // The file name carries clip, position and size, e.g. clip0 at frame 40 for 160x90
                // gives clip0_40_160x90.bmp, so pictures of one frame at different sizes don't
                // overwrite each other.
                var content = new SnapPicContent
                {
                    FileName = resource,
                    OutFile = Path.Combine(SplitThumbCacheManager.CacheFolder, $"{clipId}_{position}_{width}x{height}.bmp"),
                    Position = position,
                    Width = width,
                    Height = height,
                };
                var cmd = m_ipcContainer.BuildCommand(MovieCommand.Snapshot, content, true);
                // Only a reply of "true", in any case, counts as written; a timeout or pipe
                // failure gives null and goes to the else branch.
                if (m_ipcContainer.Send(m_port, cmd, 60000).ToBoolean())
                {
                    pics[position] = content.OutFile;
                }
                else
                {
                    m_logger.Log(LogType.ERROR, "Screenshot failed,FrameNo:" + position, null);
                }
            }
            // Empty when the list is empty or every snapshot failed.
            return pics;
        }
    }
}
