/*
 * Drives the docked main window that lists feed items. The constructor subscribes to messenger
 * tokens for the docking side, the options dialog and closing. On load the window registers as an
 * app bar, hands its handle to App, changes its extended style and may trigger a silent update
 * check. A click on an item opens a detail popup on the side away from the docked edge. The search
 * box and the HideOldFeeds and ExpirationDelay settings feed the filter of the FeedItems view,
 * which is refreshed only on Enter, Escape, search or cancel. Mouse and focus events switch
 * InterceptMouse on and off.
 */
using GalaSoft.MvvmLight.Messaging;
using Telnoto.FeedReader.Entities;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telnoto.FeedReader
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Read when registering the app bar and when placing the options dialog and detail popup.
        /// </summary>
        private AppBarAnchor _anchor = AppBarAnchor.Right;
        private InterceptMouse _interceptMouse;

        public MainWindow()
        {
            // True content selects Left and anything else selects Right. The handler only updates
            // the field, so a bar that is already registered does not move by itself.
            Messenger.Default.Register<GenericMessage<bool>>(this, Token.SetAnchorEdge,
                m => _anchor = m.Content == true ? AppBarAnchor.Left : AppBarAnchor.Right);

            Messenger.Default.Register<NotificationMessageAction>(this, Token.ShowOptions, ShowOptions);
            Messenger.Default.Register<MessageBase>(this, Token.CloseApp, m => Close());

            InitializeComponent();

            // Created after InitializeComponent, because _scrollViewer is assigned from the XAML
            // there.
            _interceptMouse = new InterceptMouse(_scrollViewer);
        }

        #region Window

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            AppBarFunctions.SetAppBar(this, _anchor);

            // The native handle exists only once the window is loaded. App stores it in
            // MainWindowHandle.
            var sourceHandle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
            ((App)Application.Current).MainWindowHandle = sourceHandle;

            // Reads the extended style at index -20, ORs in bit 0x80 and writes the value back, so
            // all other style bits are kept.
            int extendedStyle = (int)WinAPI.GetWindowLong(sourceHandle, -20);
            extendedStyle |= 0x00000080;
            WinAPI.SetWindowLong(sourceHandle, -20, (IntPtr)extendedStyle);

            // Compares dates only, so time of day is ignored: a check made on one day qualifies
            // again on the same weekday a week later, when the difference is exactly 7. Silent
            // mode reports nothing when the app is up to date or the check fails.
            if (Configuration.Instance.CheckForUpdate == UpdateOptions.Always ||
                (Configuration.Instance.CheckForUpdate == UpdateOptions.OnceAWeek &&
                (DateTime.Now.Date - Configuration.Instance.LastUpdateCheck.Date).TotalDays >= 7))
            {
                ((App)Application.Current).CheckForUpdate(true);
            }

            // Hooked only here, so size changes made before loading finishes are not copied into
            // WindowWidth.
            SizeChanged += Window_SizeChanged;
        }

        /// <summary>
        /// Restore the working area to its initial state.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Unregistering first stops messenger handlers from running against a window that is
            // closing.
            Messenger.Default.Unregister(this);
            AppBarFunctions.SetAppBar(this, AppBarAnchor.None);
        }

        /// <summary>
        /// Cleanup the MainContext.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            context.Cleanup();
        }

        private void ShowOptions(NotificationMessageAction message)
        {
            // Sets Owner, Top and Left before ShowDialog.
            var optionsWindow = new OptionsWindow();
            optionsWindow.Owner = this;
            optionsWindow.Top = Top;

            // Docked left, the dialog starts at x = Width. Docked right, it ends at this window's
            // left edge: Left 1720 with a dialog Width of 400 gives 1320. Any other anchor leaves
            // Left unchanged.
            switch (_anchor)
            {
                case AppBarAnchor.Left:
                    optionsWindow.Left = Width;
                    break;
                case AppBarAnchor.Right:
                    optionsWindow.Left = Left - optionsWindow.Width;
                    break;
            }

            optionsWindow.ShowDialog();
            // ShowDialog blocks, so the sender's callback runs only after the dialog has closed.
            message.Execute();
        }

        #endregion Window

        private void _hypTitle_Click(object sender, RoutedEventArgs e)
        {
            // The popup closes before anything is opened, whether or not the link is valid.
            var feedItem = (sender as FrameworkContentElement).DataContext as FeedItem;
            _detailPopup.IsOpen = false;

            var uri = feedItem.Url;

            // Relative addresses have no scheme and cannot be launched, so the user sees the raw
            // string instead.
            if (!uri.IsAbsoluteUri)
            {
                var msg = String.Format("L'adresse du lien semble incomplète. Impossible d'ouvrir le lien.\r\n\r\n{0}",
                                 uri.OriginalString);

                MessageBox.Show(this, msg, "FeedReader", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Only http and https are passed to the shell; anything else is reported and dropped.
            if (uri.Scheme != Uri.UriSchemeHttp && uri.Scheme != Uri.UriSchemeHttps)
            {
                var msg = String.Format("L'adresse du lien n'est pas une adresse web. Impossible d'ouvrir le lien.\r\n\r\n{0}",
                                 uri.OriginalString);

                MessageBox.Show(this, msg, "FeedReader", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            try
            {
                // Starting the URL uses the shell's default handler. If that throws, iexplore.exe
                // is tried with the URL as its argument, and only a second failure is traced and
                // shown.
                System.Diagnostics.Process.Start(uri.AbsoluteUri);
            }
            catch
            {
                try
                {
                    System.Diagnostics.Process.Start("iexplore.exe", uri.AbsoluteUri);
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.TraceError(ex.Format());

                    MessageBox.Show(this, "L'ouverture du navigateur a échoué. Veuillez réessayer.", "FeedReader",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void _btnClose_Click(object sender, RoutedEventArgs e)
        {
            _detailPopup.IsOpen = false;
        }

        private void parentGrid_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Closing before reassigning lets a click on another item place the popup afresh. It
            // opens on the side opposite the docked edge.
            Grid grid = sender as Grid;

            _detailPopup.IsOpen = false;
            _detailPopup.DataContext = grid.DataContext;
            _detailPopup.PlacementTarget = grid;

            switch (_anchor)
            {
                case AppBarAnchor.Left:
                    _detailPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                    break;
                case AppBarAnchor.Right:
                    _detailPopup.Placement = System.Windows.Controls.Primitives.PlacementMode.Left;
                    break;
            }

            _detailPopup.IsOpen = true;
        }

        private void _txtSearch_KeyDown(object sender, KeyEventArgs e)
        {
            // Escape clears the text and refreshes. Enter only refreshes, because typing alone
            // does not refilter the view.
            if (e.Key == Key.Escape)
            {
                _txtSearch.Text = String.Empty;
                ((System.Windows.Data.CollectionViewSource)this.FindResource("FeedItems")).View.Refresh();
            }
            else if (e.Key == Key.Return)
            {
                ((System.Windows.Data.CollectionViewSource)this.FindResource("FeedItems")).View.Refresh();
            }
        }

        private void _txtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Only shows or hides the cancel button and does not refilter the view.
            bool enableCancel = !String.IsNullOrEmpty(_txtSearch.Text);
            _btnCancel.IsEnabled = enableCancel;
            _btnCancel.Visibility = enableCancel ? Visibility.Visible : Visibility.Collapsed;
        }

        private void _btnSearch_Click(object sender, RoutedEventArgs e)
        {
            ((System.Windows.Data.CollectionViewSource)this.FindResource("FeedItems")).View.Refresh();
        }

        private void _btnCancel_Click(object sender, RoutedEventArgs e)
        {
            _txtSearch.Text = String.Empty;
            ((System.Windows.Data.CollectionViewSource)this.FindResource("FeedItems")).View.Refresh();
        }

        private void FeedItems_Filter(object sender, System.Windows.Data.FilterEventArgs e)
        {
            // Items that are not FeedItem keep the default Accepted value.
            FeedItem item = e.Item as FeedItem;

            if (item != null)
            {
                // With HideOldFeeds on and ExpirationDelay 30, an item dated 31 days ago is
                // rejected. With HideOldFeeds off, only the search decides.
                e.Accepted = (!Configuration.Instance.HideOldFeeds ||
                             item.Date > DateTime.Now.AddDays(-Configuration.Instance.ExpirationDelay)) &&
                             MatchSearchCriteria(item);
            }
        }

        private bool MatchSearchCriteria(FeedItem item)
        {
            // An empty or whitespace-only search accepts every item.
            if (String.IsNullOrWhiteSpace(_txtSearch.Text))
                return true;

            System.Globalization.CompareInfo comp = System.Globalization.CultureInfo.CurrentCulture.CompareInfo;
            // IgnoreNonSpace drops diacritics, so with IgnoreCase a search for "ete" finds "Été".
            // Title, Source and Summary are tried in that order, and the first hit returns true.
            System.Globalization.CompareOptions option = System.Globalization.CompareOptions.IgnoreCase |
                                                         System.Globalization.CompareOptions.IgnoreNonSpace;
            
            if (!String.IsNullOrEmpty(item.Title) && comp.IndexOf(item.Title, _txtSearch.Text, option) >= 0)
                return true;

            if (!String.IsNullOrEmpty(item.Source) && comp.IndexOf(item.Source, _txtSearch.Text, option) >= 0)
                return true;

            if (!String.IsNullOrEmpty(item.Summary) && comp.IndexOf(item.Summary, _txtSearch.Text, option) >= 0)
                return true;

            return false;
        }

        #region Resize
        
        private void Border_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            AppBarFunctions.ResizeAppBar(this, _anchor);
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Updates only the in-memory setting; disk is written only when Save is called.
            Configuration.Instance.WindowWidth = ActualWidth;
        }

        #endregion

        #region Reveal

        private void Window_MouseEnter(object sender, MouseEventArgs e)
        {
            // Interception starts when the mouse enters an unfocused window. Gaining focus or the
            // mouse leaving stops it, and losing focus while the mouse is still over restarts it.
            if (!IsFocused && _interceptMouse != null)
            {
                _interceptMouse.StartIntercepting();
            }
        }

        private void Window_MouseLeave(object sender, MouseEventArgs e)
        {
            if (_interceptMouse != null)
            {
                _interceptMouse.StopIntercepting();
            }
        }

        private void Window_GotFocus(object sender, RoutedEventArgs e)
        {
            if (_interceptMouse != null)
            {
                _interceptMouse.StopIntercepting();
            }
        }

        private void Window_LostFocus(object sender, RoutedEventArgs e)
        {
            if (IsMouseOver && _interceptMouse != null)
            {
                _interceptMouse.StartIntercepting();
            }
        }
        
        #endregion Reveal
    }
}
