/*
 * Shows a modal message box with its own title bar, as either a single OK button or a Yes/No pair,
 * and reports the answer. The static Show builds the window, blocks in ShowDialog, then reads the
 * result field, which only the Yes/OK handler sets.
 */
using System.Windows;
using System.Windows.Input;

namespace Zenmedex.Dialogs
{
    /// <summary>
    /// Interaction logic for InfoMessage.xaml
    /// </summary>
    public partial class InfoMessage : Window
    {
        /// <summary>
        /// Stays false unless btn_Yes_Click runs, so No, the close button or any other way of
        /// closing gives false.
        /// </summary>
        private bool result;

        public InfoMessage(string message, string title, bool yesNo)
        {
            InitializeComponent();
            txtb_Message.Text = message;
            txtb_Title.Text = title;
            Title = title;
            btn_Yes.Content = yesNo ? "Yes" : "OK";
            // In OK mode the No button is collapsed, leaving one button whose click gives true.
            btn_No.Visibility = yesNo ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        ///     Shows the message modally: true for OK or Yes, false for No or a close
        /// </summary>
        public static bool? Show(string message, string title, bool yesNo = false)
        {
            InfoMessage infoMessage = new InfoMessage(message, title, yesNo);
            infoMessage.ShowDialog();
            return infoMessage.result;
        }

        private void btn_Yes_Click(object sender, RoutedEventArgs e)
        {
            result = true;
            Close();
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a single left press starts DragMove; a double click is ignored.
            if (e.ChangedButton == MouseButton.Left)
                if (e.ClickCount != 2)
                    DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
