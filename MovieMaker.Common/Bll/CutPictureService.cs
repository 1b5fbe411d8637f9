using System;
using System.Collections.Generic;
using MovieMaker.Communication;
using MovieMaker.LogFactory.ITF;

namespace MovieMaker.Bll.Services
{
    /// <summary>
    /// Has the player write pictures of a clip's frames.
    /// </summary>
    public class CutPictureService
    {
        public CutPictureService(IPCContainer ipcContainer, EPort port, ILog logger)
        {
            throw new NotImplementedException();
        }

        public Dictionary<int, string> GetPics(string clipId, string resource, List<int> positions, int width, int height)
        {
            throw new NotImplementedException();
        }
    }
}
