namespace Telnoto.FeedReader
{
    /// <summary>
    /// The screen edge the bar is docked on; None releases the edge.
    /// </summary>
    public enum AppBarAnchor
    {
        Left,
        Right,
        None
    }
}
