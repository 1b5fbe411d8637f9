using MovieMaker.Communication;
using MovieMaker.Communication.ITF;
using static MovieMaker.Models.Model.EnumType;

namespace MovieMaker.Models.JsonModels
{
    /// <summary>
    /// A clip on a track; In and Out are source frame numbers.
    /// </summary>
    public class AddClipContent
    {
        public string ID { get; set; }
        public string In { get; set; }
        public string Out { get; set; }
        public int Index { get; set; }
        public string MltService { get; set; }
        public string Resource { get; set; }
        public string Title { get; set; }
        public string Type { get; set; }
        public string TrackID { get; set; }
        public MaterialModel RawModel { get; set; }
    }

    /// <summary>
    /// Changes the clip at IndexOld to the given range and moves it to Index.
    /// </summary>
    public class AlertClip
    {
        public string ID { get; set; }
        public int Index { get; set; }
        public int IndexOld { get; set; }
        public string In { get; set; }
        public string Out { get; set; }
        public string MltService { get; set; }
        public string Resource { get; set; }
        public string Title { get; set; }
        public string TrackID { get; set; }
        public string Type { get; set; }
    }

    public class DeleteClipContent
    {
        public string ClipID { get; set; }
        public int Index { get; set; }
        public string TrackID { get; set; }
    }

    public class DeleteAllClip
    {
        public string TrackID { get; set; }
    }

    public class ProjectContent
    {
        public string FileName { get; set; }
    }

    /// <summary>
    /// Frame Position of FileName written to OutFile; a Width or Height of 0 keeps the frame's
    /// own size.
    /// </summary>
    public class SnapPicContent
    {
        public string FileName { get; set; }
        public string OutFile { get; set; }
        public int Position { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
    }

    public class AddTrackContent
    {
        public AddTrackContent()
        {
        }

        public AddTrackContent(TrackType trackType, string trackID, bool visible)
        {
            TrackType = trackType;
            TrackID = trackID;
            Visible = visible;
        }

        public TrackType TrackType { get; set; }
        public string TrackID { get; set; }
        public bool Visible { get; set; }
    }

    /// <summary>
    /// One command of a multi-action command.
    /// </summary>
    public class JsonActionBase : IAction
    {
        public JsonActionBase(MovieCommand command, object content = null)
        {
            Command = command;
            Content = content;
        }

        public MovieCommand Command { get; private set; }
        public object Content { get; private set; }
    }
}
