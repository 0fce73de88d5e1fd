using System;

namespace Telnoto.FeedReader.Entities
{
    public class FeedItem
    {
        public string Title { get; set; }

        public string Source { get; set; }

        public string Summary { get; set; }

        public DateTime Date { get; set; }

        /// <summary>
        /// Never null when built by MainContext; an entry without a link gets an empty relative
        /// Uri.
        /// </summary>
        public Uri Url { get; set; }
    }
}
