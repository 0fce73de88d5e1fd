using System;
using System.IO;
using System.Reflection;
using System.Xml.Linq;
using Telnoto.FeedReader.Entities;
using Xunit;

namespace Telnoto.FeedReader.Tests
{
    public class ConfigurationTests
    {
        /// <summary>
        /// Read by reflection so the tests delete and write the very path Configuration uses.
        /// MainContextTests and OptionsContextTests share it.
        /// </summary>
        internal static readonly string ConfFile = (string)typeof(Configuration)
            .GetField("CONF_FILE", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);

        private static Configuration Load()
        {
            // Calls the non-public Load directly to get a fresh object read from disk rather than
            // the shared Instance. Its exceptions surface wrapped in TargetInvocationException.
            return (Configuration)typeof(Configuration)
                .GetMethod("Load", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
        }

        [Fact]
        public void MissingOrForeignFileGivesTheDefaultsWrittenBack()
        {
            // Null means no file at all. The other has a root other than FeedReader, so its
            // RefreshInterval of 9 must be ignored.
            foreach (var content in new[] { null, "<Other><RefreshInterval>9</RefreshInterval></Other>" })
            {
                File.Delete(ConfFile);
                if (content != null)
                    File.WriteAllText(ConfFile, content);

                var config = Load();

                Assert.Equal(5, config.RefreshInterval);
                Assert.True(config.HideOldFeeds);
                Assert.Equal(30, config.ExpirationDelay);
                Assert.False(config.LeftAnchor);
                Assert.Equal(UpdateOptions.OnceAWeek, config.CheckForUpdate);
                Assert.Equal(DateTime.MinValue, config.LastUpdateCheck);
                Assert.Equal(200, config.WindowWidth);
                Assert.Empty(config.Groups);
                Assert.Empty(config.FeedUrls);
                // Load writes the defaults back under a FeedReader root.
                Assert.Equal("FeedReader", XDocument.Load(ConfFile).Root.Name.LocalName);
            }
        }

        [Fact]
        public void SavedConfigurationReadsBack()
        {
            // A non-ASCII name checks that the text survives the write and read unchanged.
            var group = new Group { Id = Guid.NewGuid(), Name = "Actualités" };
            // The fractional WindowWidth 260.5 checks the value is kept as a double, not rounded.
            var config = new Configuration
            {
                RefreshInterval = 12,
                HideOldFeeds = false,
                ExpirationDelay = 3,
                LeftAnchor = true,
                CheckForUpdate = UpdateOptions.Never,
                LastUpdateCheck = new DateTime(2026, 12, 1, 8, 30, 0),
                WindowWidth = 260.5
            };
            config.Groups.Add(group);
            config.FeedUrls.Add(new FeedUrl { Url = "https://example.org/rss", GroupId = group.Id });
            config.Save();

            var loaded = Load();

            Assert.Equal(12, loaded.RefreshInterval);
            Assert.False(loaded.HideOldFeeds);
            Assert.Equal(3, loaded.ExpirationDelay);
            Assert.True(loaded.LeftAnchor);
            Assert.Equal(UpdateOptions.Never, loaded.CheckForUpdate);
            Assert.Equal(config.LastUpdateCheck, loaded.LastUpdateCheck);
            Assert.Equal(260.5, loaded.WindowWidth);
            Assert.Equal(group.Id, Assert.Single(loaded.Groups).Id);
            Assert.Equal("Actualités", loaded.Groups[0].Name);
            var feed = Assert.Single(loaded.FeedUrls);
            Assert.Equal("https://example.org/rss", feed.Url);
            Assert.Equal(group.Id, feed.GroupId);
        }

        [Fact]
        public void LoadRaisesValuesBelowOneAndDropsUnknownGroups()
        {
            var groupId = Guid.NewGuid();
            // RefreshInterval 0 and ExpirationDelay -5 must both become 1. Feed b names a group
            // absent from Groups.
            File.WriteAllText(ConfFile,
                "<FeedReader><Groups><Group><Id>" + groupId + "</Id><Name>Tech</Name></Group></Groups>" +
                "<FeedUrls><FeedUrl><Url>a</Url><GroupId>" + groupId + "</GroupId></FeedUrl>" +
                "<FeedUrl><Url>b</Url><GroupId>" + Guid.NewGuid() + "</GroupId></FeedUrl></FeedUrls>" +
                "<RefreshInterval>0</RefreshInterval><ExpirationDelay>-5</ExpirationDelay></FeedReader>");

            var config = Load();

            Assert.Equal(1, config.RefreshInterval);
            Assert.Equal(1, config.ExpirationDelay);
            // FeedUrls keep their file order. The feed with the unknown group falls back to
            // Guid.Empty, meaning ungrouped.
            Assert.Equal(groupId, config.FeedUrls[0].GroupId);
            Assert.Equal(Guid.Empty, config.FeedUrls[1].GroupId);
        }
    }
}
