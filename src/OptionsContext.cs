using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Telnoto.FeedReader.Entities;
using System;
using System.Linq;

namespace Telnoto.FeedReader
{
    /// <summary>
    /// Edits Configuration.Instance directly; OK saves it.
    /// </summary>
    public class OptionsContext : ViewModelBase
    {
        private string _newGroupName;
        private string _newFeedUrl;
        private Group _newFeedGroup;

        public OptionsContext()
        {
            AddGroupCommand = new RelayCommand(AddGroup);
            RenameGroupCommand = new RelayCommand(RenameGroup);
            RemoveGroupCommand = new RelayCommand(RemoveGroup);
            AddFeedCommand = new RelayCommand(AddFeed);
            RemoveFeedCommand = new RelayCommand(RemoveFeed);
            OkCommand = new RelayCommand(Ok);
        }

        /// <summary>
        /// Bindings edit the shared instance live; OK saves it, and so does MainContext.Cleanup at
        /// exit.
        /// </summary>
        public Configuration Configuration
        {
            get { return Configuration.Instance; }
        }

        public Group SelectedGroup { get; set; }

        public FeedUrl SelectedFeed { get; set; }

        public string NewGroupName
        {
            get { return _newGroupName; }
            set { Set(ref _newGroupName, value); }
        }

        public string NewFeedUrl
        {
            get { return _newFeedUrl; }
            set { Set(ref _newFeedUrl, value); }
        }

        /// <summary>
        /// The group of the next feed added; none when null.
        /// </summary>
        public Group NewFeedGroup
        {
            get { return _newFeedGroup; }
            set { Set(ref _newFeedGroup, value); }
        }

        public RelayCommand AddGroupCommand { get; private set; }

        public RelayCommand RenameGroupCommand { get; private set; }

        public RelayCommand RemoveGroupCommand { get; private set; }

        public RelayCommand AddFeedCommand { get; private set; }

        public RelayCommand RemoveFeedCommand { get; private set; }

        public RelayCommand OkCommand { get; private set; }

        private void AddGroup()
        {
            // Only blank names are refused; names are stored untrimmed and may repeat.
            if (Refused(String.IsNullOrWhiteSpace(NewGroupName), "Le nom du groupe ne peut pas être vide."))
                return;

            // Feeds link to the Guid, not the name, so a rename leaves them attached.
            Configuration.Groups.Add(new Group { Id = Guid.NewGuid(), Name = NewGroupName });
            NewGroupName = String.Empty;
        }

        private void RenameGroup()
        {
            // Captured now, so the rename applies to this group even if the selection changes
            // before the answer.
            var group = SelectedGroup;

            if (group == null)
                return;

            // The window listening on RenameGroup asks for the name and passes it to this
            // callback.
            Messenger.Default.Send(new NotificationMessageAction<string>("Nouveau nom du groupe :", name =>
            {
                if (!Refused(String.IsNullOrWhiteSpace(name), "Le nom du groupe ne peut pas être vide."))
                {
                    group.Name = name;
                }
            }), Token.RenameGroup);
        }

        /// <summary>
        /// The feeds of a removed group are kept without a group, as Configuration's Load does.
        /// </summary>
        private void RemoveGroup()
        {
            var group = SelectedGroup;

            if (group == null)
                return;

            // Only the items change, never the list, so enumerating it here stays valid.
            foreach (var feedUrl in Configuration.FeedUrls.Where(f => f.GroupId == group.Id))
            {
                feedUrl.GroupId = Guid.Empty;
            }

            Configuration.Groups.Remove(group);
        }

        private void AddFeed()
        {
            Uri uri;
            bool isWebAddress = Uri.TryCreate(NewFeedUrl, UriKind.Absolute, out uri) &&
                                (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps);

            if (Refused(!isWebAddress, "L'adresse du flux doit être une adresse web complète (http:// ou https://)."))
                return;

            // The text is stored as typed; a feed already listed can be added again.
            Configuration.FeedUrls.Add(new FeedUrl
            {
                Url = NewFeedUrl,
                GroupId = NewFeedGroup != null ? NewFeedGroup.Id : Guid.Empty
            });
            NewFeedUrl = String.Empty;
            // Reset so that the next feed starts without a group.
            NewFeedGroup = null;
        }

        private void RemoveFeed()
        {
            if (SelectedFeed != null)
            {
                Configuration.FeedUrls.Remove(SelectedFeed);
            }
        }

        private void Ok()
        {
            Configuration.Save();
            // If Save throws, this close message is never sent.
            Messenger.Default.Send(new MessageBase(), Token.CloseOptions);
        }

        /// <summary>
        /// A refused input is explained to the user through the options window.
        /// </summary>
        private static bool Refused(bool refused, string explanation)
        {
            if (refused)
            {
                Messenger.Default.Send(new NotificationMessage(explanation), Token.OptionsMessage);
            }

            return refused;
        }
    }
}
