/*
 * Tests OptionsContext's commands against the shared Configuration singleton, with the Messenger
 * answering as the options window would: rename requests get _newName back, and refusal
 * notifications are collected in _explanations. The constructor empties groups and feeds and
 * registers both handlers. Dispose empties them again and resets the Messenger, so each test
 * starts from the same blank state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Messaging;
using Telnoto.FeedReader.Entities;
using Xunit;

namespace Telnoto.FeedReader.Tests
{
    public class OptionsContextTests : IDisposable
    {
        private readonly object _recipient = new object();
        private readonly List<string> _explanations = new List<string>();
        private readonly OptionsContext _context = new OptionsContext();
        /// <summary>
        /// Reply the rename handler hands back, so it must be set before RenameGroupCommand runs.
        /// </summary>
        private string _newName;

        public OptionsContextTests()
        {
            Configuration.Instance.Groups.Clear();
            Configuration.Instance.FeedUrls.Clear();

            // Answered as OptionsWindow does.
            Messenger.Default.Register<NotificationMessageAction<string>>(_recipient, Token.RenameGroup, m => m.Execute(_newName));
            // Each refusal arrives as one notification, so the count of collected texts equals the
            // number of rejected edits.
            Messenger.Default.Register<NotificationMessage>(_recipient, Token.OptionsMessage, m => _explanations.Add(m.Notification));
        }

        public void Dispose()
        {
            Configuration.Instance.Groups.Clear();
            Configuration.Instance.FeedUrls.Clear();
            // Drops every registration, including the one OkSavesAndClosesTheOptions adds, so
            // handlers do not pile up from test to test.
            Messenger.Reset();
        }

        [Fact]
        public void EditsGroupsAndFeeds()
        {
            _context.NewGroupName = "Tech";
            _context.AddGroupCommand.Execute(null);
            var group = Assert.Single(Configuration.Instance.Groups);
            Assert.NotEqual(Guid.Empty, group.Id);

            _context.SelectedGroup = group;
            _newName = "Sciences";
            _context.RenameGroupCommand.Execute(null);
            Assert.Equal("Sciences", group.Name);

            _context.NewFeedUrl = "https://example.org/rss";
            _context.NewFeedGroup = group;
            _context.AddFeedCommand.Execute(null);
            _context.NewFeedUrl = "http://example.org/atom";
            _context.AddFeedCommand.Execute(null);
            Assert.Equal(group.Id, Configuration.Instance.FeedUrls[0].GroupId);
            Assert.Equal(Guid.Empty, Configuration.Instance.FeedUrls[1].GroupId);

            // Removing the selected group keeps its feeds but sets their GroupId back to
            // Guid.Empty, as the next assertion checks.
            _context.RemoveGroupCommand.Execute(null);
            Assert.Empty(Configuration.Instance.Groups);
            Assert.Equal(Guid.Empty, Configuration.Instance.FeedUrls[0].GroupId);

            _context.SelectedFeed = Configuration.Instance.FeedUrls[0];
            _context.RemoveFeedCommand.Execute(null);
            Assert.Equal("http://example.org/atom", Assert.Single(Configuration.Instance.FeedUrls).Url);
            // None of the valid edits above, https or http alike, produced a refusal.
            Assert.Empty(_explanations);
        }

        [Fact]
        public void RefusesBlankNamesAndNonWebAddresses()
        {
            var group = new Group { Id = Guid.NewGuid(), Name = "Tech" };
            Configuration.Instance.Groups.Add(group);

            _context.NewGroupName = " ";
            _context.AddGroupCommand.Execute(null);
            _context.SelectedGroup = group;
            _newName = "";
            _context.RenameGroupCommand.Execute(null);
            foreach (var address in new[] { "ftp://example.org/rss", "flux.xml" })
            {
                _context.NewFeedUrl = address;
                _context.AddFeedCommand.Execute(null);
            }

            // Four refusals: whitespace-only name, empty rename, ftp scheme and a relative path.
            Assert.Equal(4, _explanations.Count);
            Assert.Equal("Tech", Assert.Single(Configuration.Instance.Groups).Name);
            Assert.Empty(Configuration.Instance.FeedUrls);
        }

        [Fact]
        public void OkSavesAndClosesTheOptions()
        {
            bool closed = false;
            Messenger.Default.Register<MessageBase>(_recipient, Token.CloseOptions, m => closed = true);
            // Deleting the file first means its presence afterwards can only come from OkCommand
            // writing it.
            File.Delete(ConfigurationTests.ConfFile);

            _context.OkCommand.Execute(null);

            Assert.True(File.Exists(ConfigurationTests.ConfFile));
            Assert.True(closed);
        }
    }
}
