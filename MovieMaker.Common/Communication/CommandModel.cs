namespace MovieMaker.Communication
{
    /// <summary>
    /// The player process that a command is sent to.
    /// </summary>
    public enum EPort
    {
        MAIN_WINDOW,
        PART_MEDIAPLAYER,
    }

    public enum MovieCommand
    {
        IPC_CMD_MULTACTION,
        IPC_CMD_FULLSPLIT_CLEANTRACK,
        IPC_CMD_FULLSPLIT_ADDTRACK,
        IPC_CMD_ADD_CLIP,
        IPC_CMD_FULLSPLIT_ALERT_CLIP,
        IPC_CMD_DELETE_CLIP,
        IPC_CMD_DELETE_ALL_CLIP,
        IPC_CMD_FULLSPLIT_SAVEPROJ,
        IPC_CMD_FULLSPLIT_OPENPROJ,
        IPC_CMD_FULLSPLIT_IDLE,
        IPC_CMD_GET_TOTALFRAME,
        IPC_CMD_REPLAY,
        IPC_CMD_PLAY,
        IPC_CMD_PAUSE,
        IPC_CMD_STOP,
        IPC_CMD_SEEK,
        IPC_CMD_RESIZE,
        Snapshot,
    }

    /// <summary>
    /// What goes over the pipe; a multi-action command carries its actions as Content.
    /// </summary>
    public class CommandModel
    {
        public MovieCommand Command { get; set; }
        public object Content { get; set; }
        public bool IsSync { get; set; }
    }
}
