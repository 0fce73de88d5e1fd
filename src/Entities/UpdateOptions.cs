namespace Telnoto.FeedReader.Entities
{
    /// <summary>
    /// OnceAWeek comes first, so it is the default of a new configuration.
    /// </summary>
    public enum UpdateOptions
    {
        OnceAWeek,
        Always,
        Never
    }
}
