using System;
using System.IO;
using System.Linq;
using System.Threading;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Telnoto.FeedReader.Entities;
using Xunit;

namespace Telnoto.FeedReader.Tests
{
    public class MainContextTests : IDisposable
    {
        /// <summary>
        /// Dated 1 and 5 June, with the Atom entry on 3 June. Newest first therefore interleaves
        /// the sources: Nouveau, Milieu, Ancien.
        /// </summary>
        private const string Rss =
            "<rss version=\"2.0\"><channel><title>Blog RSS</title><link>http://example.org/</link><description>d</description>" +
            "<item><title>Ancien</title><link>http://example.org/1</link><description>Résumé un</description><pubDate>Mon, 01 Jun 2026 10:00:00 GMT</pubDate></item>" +
            "<item><title>Nouveau</title><link>http://example.org/3</link><description>Résumé trois</description><pubDate>Fri, 05 Jun 2026 10:00:00 GMT</pubDate></item>" +
            "</channel></rss>";

        private const string Atom =
            "<feed xmlns=\"http://www.w3.org/2005/Atom\"><title>Journal Atom</title><id>urn:a</id><updated>2026-06-03T10:00:00Z</updated>" +
            "<entry><title>Milieu</title><id>urn:a:1</id><updated>2026-06-03T10:00:00Z</updated><link href=\"http://example.org/2\" /><summary>Résumé deux</summary></entry>" +
            "</feed>";

        /// <summary>
        /// xUnit builds a new instance per test, so each test gets its own folder.
        /// </summary>
        private readonly string _folder = Directory.CreateTempSubdirectory("feeds").FullName;
        private readonly object _recipient = new object();

        public MainContextTests()
        {
            // Configuration.Instance is shared, so feeds from earlier tests are dropped.
            // LeftAnchor false makes the first edge sent false.
            Configuration.Instance.FeedUrls.Clear();
            Configuration.Instance.LeftAnchor = false;
        }

        public void Dispose()
        {
            Configuration.Instance.FeedUrls.Clear();
            // Drops every registration, so these handlers never catch messages from later tests.
            Messenger.Reset();
        }

        private string AddFeed(string name, string content)
        {
            var path = Path.Combine(_folder, name);
            // With null content the path is still listed but no file exists, giving an unreadable
            // feed.
            if (content != null)
                File.WriteAllText(path, content);
            Configuration.Instance.FeedUrls.Add(new FeedUrl { Url = path });
            return path;
        }

        private static MainContext NewContext()
        {
            // In place of WPF's context, one that runs the posted updates on the thread pool.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            return new MainContext();
        }

        private static void WaitFor(Func<bool> condition)
        {
            // Loading completes on another thread. This polls every 20 ms and fails after 10 s.
            var deadline = DateTime.Now.AddSeconds(10);
            while (!condition())
            {
                Assert.True(DateTime.Now < deadline, "FeedItems was not loaded in time.");
                Thread.Sleep(20);
            }
        }

        [Fact]
        public void ListsTheEntriesOfEveryReadableFeedNewestFirst()
        {
            AddFeed("blog.rss", Rss);
            // Must be skipped without stopping the two readable feeds.
            AddFeed("absent.xml", null);
            AddFeed("journal.atom", Atom);

            var context = NewContext();
            WaitFor(() => context.FeedItems.Count == 3);
            context.Cleanup();

            Assert.Equal(new[] { "Nouveau", "Milieu", "Ancien" }, context.FeedItems.Select(i => i.Title));
            var atomItem = context.FeedItems[1];
            Assert.Equal("Journal Atom", atomItem.Source);
            Assert.Equal("Résumé deux", atomItem.Summary);
            // The expected instants are converted to local time, so the check holds in any time
            // zone.
            Assert.Equal(new DateTimeOffset(2026, 6, 3, 10, 0, 0, TimeSpan.Zero).LocalDateTime, atomItem.Date);
            Assert.Equal(new Uri("http://example.org/2"), atomItem.Url);
            var rssItem = context.FeedItems[2];
            Assert.Equal("Blog RSS", rssItem.Source);
            Assert.Equal("Résumé un", rssItem.Summary);
            Assert.Equal(new DateTimeOffset(2026, 6, 1, 10, 0, 0, TimeSpan.Zero).LocalDateTime, rssItem.Date);
            Assert.Equal(new Uri("http://example.org/1"), rssItem.Url);
        }

        [Fact]
        public void SendsTheEdgeAndReloadsWhenTheOptionsWindowCloses()
        {
            bool? leftEdge = null;
            NotificationMessageAction showOptions = null;
            Messenger.Default.Register<GenericMessage<bool>>(_recipient, Token.SetAnchorEdge, m => leftEdge = m.Content);
            Messenger.Default.Register<NotificationMessageAction>(_recipient, Token.ShowOptions, m => showOptions = m);
            AddFeed("journal.atom", Atom);

            var context = NewContext();
            // The edge is sent during construction, before any feed loads.
            Assert.False(leftEdge);
            WaitFor(() => context.FeedItems.Count == 1);

            // Executing the captured action stands for the options window closing. The edits made
            // in between are what the context must pick up.
            context.ShowOptionsCommand.Execute(null);
            Configuration.Instance.LeftAnchor = true;
            AddFeed("blog.rss", Rss);
            showOptions.Execute();

            Assert.True(leftEdge);
            // The reload reads both files: 1 Atom entry plus 2 RSS items.
            WaitFor(() => context.FeedItems.Count == 3);
            context.Cleanup();
        }

        [Fact]
        public void CloseSendsCloseAppAndCleanupSavesTheConfiguration()
        {
            bool closed = false;
            Messenger.Default.Register<MessageBase>(_recipient, Token.CloseApp, m => closed = true);
            var context = NewContext();

            context.CloseCommand.Execute(null);
            // Deleted after Close, so the file found afterwards can only come from Cleanup.
            File.Delete(ConfigurationTests.ConfFile);
            context.Cleanup();

            Assert.True(closed);
            Assert.True(File.Exists(ConfigurationTests.ConfFile));
        }
    }
}
