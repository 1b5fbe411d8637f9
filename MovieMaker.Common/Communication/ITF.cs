namespace MovieMaker.Communication.ITF
{
    /// <summary>
    /// One command with its content, sent inside a multi-action command.
    /// </summary>
    public interface IAction
    {
        MovieCommand Command { get; }
        object Content { get; }
    }
}
