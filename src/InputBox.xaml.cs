using System.Windows;

namespace Telnoto.FeedReader
{
    public partial class InputBox : Window
    {
        public InputBox()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the prompt in a modal box. Returns the dialog's result, and the text typed in result.
        /// </summary>
        public static bool? GetInput(Window owner, string prompt, out string result)
        {
            var inputBox = new InputBox();
            inputBox.Owner = owner;
            inputBox._txtPrompt.Text = prompt;

            bool? dialogResult = inputBox.ShowDialog();
            result = inputBox._txtInput.Text;

            return dialogResult;
        }

        private void _btnOk_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
