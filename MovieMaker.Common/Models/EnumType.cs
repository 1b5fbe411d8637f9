/*
 * Groups the editor's enums; PlayStatus is what PlayManager reports, starting at End and moving to
 * Play, Pause or back to End.
 */
namespace MovieMaker.Models.Model
{
    public static class EnumType
    {
        public enum MessageTokenType
        {
            FullSplitMinOrMaxWindow,
        }

        public enum TrackType
        {
            Video,
        }

        public enum ClipType
        {
            Video,
        }

        public enum TransitionType
        {
            CROSSDISSLOVEL,
            DIPTOBLACK,
            BLACKTODIP,
        }

        public enum PlayStatus
        {
            Play,
            Pause,
            End,
        }
    }
}
