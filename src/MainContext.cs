using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using Telnoto.FeedReader.Entities;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.ServiceModel.Syndication;
using System.Threading;
using System.Xml;

namespace Telnoto.FeedReader
{
    public class MainContext : ViewModelBase
    {
        private readonly SynchronizationContext _uiContext;
        private readonly Timer _refreshTimer;

        /// <summary>
        /// Must be built on the UI thread so that its context is captured for the updates.
        /// </summary>
        public MainContext()
        {
            FeedItems = new ObservableCollection<FeedItem>();
            ShowOptionsCommand = new RelayCommand(ShowOptions);
            CloseCommand = new RelayCommand(() => Messenger.Default.Send(new MessageBase(), Token.CloseApp));

            // The feeds are read on the thread pool; FeedItems is only changed through the context
            // of the thread that created this instance.
            _uiContext = SynchronizationContext.Current ?? new SynchronizationContext();

            // Sent from the constructor so that MainWindow, which registers first, has the edge
            // before it loads.
            SendAnchorEdge();
            // There is no due time yet; the timer fires only once RefreshNow schedules it.
            _refreshTimer = new Timer(state => LoadFeeds());
            RefreshNow();
        }

        public ObservableCollection<FeedItem> FeedItems { get; private set; }

        public RelayCommand ShowOptionsCommand { get; private set; }

        public RelayCommand CloseCommand { get; private set; }

        /// <summary>
        /// Stops the refreshing and saves the configuration, which holds the window width.
        /// </summary>
        public override void Cleanup()
        {
            // A load already running may still post its result after this.
            _refreshTimer.Dispose();
            Configuration.Instance.Save();
            base.Cleanup();
        }

        private void ShowOptions()
        {
            // MainWindow runs the callback once the options window has closed.
            Messenger.Default.Send(new NotificationMessageAction("Options", () =>
            {
                SendAnchorEdge();
                RefreshNow();
            }), Token.ShowOptions);
        }

        private void SendAnchorEdge()
        {
            Messenger.Default.Send(new GenericMessage<bool>(Configuration.Instance.LeftAnchor), Token.SetAnchorEdge);
        }

        private void RefreshNow()
        {
            // Loads at once, then every RefreshInterval minutes; each call restarts that schedule.
            // Ticks can overlap when a load takes longer than the interval.
            _refreshTimer.Change(TimeSpan.Zero, TimeSpan.FromMinutes(Configuration.Instance.RefreshInterval));
        }

        /// <summary>
        /// A feed that cannot be read is traced and skipped. The entries of all others are listed
        /// newest first.
        /// </summary>
        private void LoadFeeds()
        {
            var items = new List<FeedItem>();

            // A copy, so edits in the options window do not disturb this loop on the pool thread.
            foreach (var feedUrl in Configuration.Instance.FeedUrls.ToList())
            {
                try
                {
                    using (XmlReader reader = XmlReader.Create(feedUrl.Url))
                    {
                        var feed = SyndicationFeed.Load(reader);

                        // An entry without a PublishDate falls back to LastUpdatedTime; with
                        // neither, its date is MinValue, which sorts last.
                        items.AddRange(feed.Items.Select(item => new FeedItem
                        {
                            Title = item.Title != null ? item.Title.Text : null,
                            Summary = item.Summary != null ? item.Summary.Text : null,
                            Source = feed.Title != null ? feed.Title.Text : null,
                            Date = (item.PublishDate != DateTimeOffset.MinValue ? item.PublishDate : item.LastUpdatedTime).LocalDateTime,
                            Url = item.Links.Select(link => link.Uri).FirstOrDefault() ?? new Uri(String.Empty, UriKind.Relative)
                        }));
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.Format());
                }
            }

            var sorted = items.OrderByDescending(item => item.Date).ToList();

            // The whole list is swapped in one posted call, so the view never shows two loads
            // mixed.
            _uiContext.Post(state =>
            {
                FeedItems.Clear();

                foreach (var item in sorted)
                {
                    FeedItems.Add(item);
                }
            }, null);
        }
    }
}
