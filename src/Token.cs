namespace Telnoto.FeedReader
{
    /// <summary>
    /// The tokens of the messages exchanged between the windows and their contexts.
    /// </summary>
    public enum Token
    {
        SetAnchorEdge,
        ShowOptions,
        CloseApp,
        RenameGroup,
        CloseOptions,
        OptionsMessage
    }
}
