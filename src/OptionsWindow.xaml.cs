/*
 * Runs the options dialog's side of three messenger tokens: it prompts for a new group name,
 * closes on request and shows warnings sent by other code. The registrations are removed when the
 * window closes, so a later options window does not receive messages twice.
 */
using GalaSoft.MvvmLight.Messaging;
using System.ComponentModel;
using System.Windows;

namespace Telnoto.FeedReader
{
    public partial class OptionsWindow : Window
    {
        public OptionsWindow()
        {
            InitializeComponent();

            // Registered after InitializeComponent, so the handlers can use the dialog as owner.
            Messenger.Default.Register<NotificationMessageAction<string>>(this, Token.RenameGroup, RenameGroup);
            Messenger.Default.Register<MessageBase>(this, Token.CloseOptions, m => Close());
            Messenger.Default.Register<NotificationMessage>(this, Token.OptionsMessage, ShowOptionsMessage);
        }

        private void RenameGroup(NotificationMessageAction<string> message)
        {
            string result;
            // GetInput returns a nullable bool, and only an explicit true runs the callback with
            // the typed name. A cancel leaves the group unchanged.
            if (InputBox.GetInput(this, message.Notification, out result) == true)
            {
                message.Execute(result);
            }
        }

        #region Window

        /// <summary>
        /// Cleanup the messenger when the window is closed.
        /// </summary>
        /// <param name="e">Parameters to process.</param>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Messenger.Default.Unregister(this);
        }

        #endregion Window

        private void ShowOptionsMessage(NotificationMessage message)
        {
            // The notification text is shown as-is, with a fixed caption and a warning icon.
            MessageBox.Show(this, message.Notification, "Message", MessageBoxButton.OK, MessageBoxImage.Warning);
        }
    }
}
