/*
 * Credentials prompt whose caller reads canceled, UserName and Password once the window closes.
 * Save, or Return in the password box, copies both entries and closes. Cancel and the close button
 * set canceled and close, leaving the two strings as they were.
 */
using System.Windows;
using System.Windows.Input;

namespace Zenmedex.Dialogs
{
    /// <summary>
    /// Interaction logic for CredentialsInput.xaml
    /// </summary>
    public partial class CredentialsInput : Window
    {
        /// <summary>
        /// Read by the caller after Close; each constructor resets it to false, so a new window
        /// reports not canceled.
        /// </summary>
        public bool canceled;
        public string UserName;
        public string Password;

        public CredentialsInput()
        {
            InitializeComponent();
            canceled = false;
        }

        public CredentialsInput(string InfoMsg)
        {
            InitializeComponent();
            canceled = false;
        }

        private void btn_Cancel_Click(object sender, RoutedEventArgs e)
        {
            canceled = true;
            Close();
        }

        private void btn_Save_Click(object sender, RoutedEventArgs e)
        {
            canceled = false;
            UserName = tb_UsernameEntry.Text;
            Password = pwb_PaswordEntry.Password;
            Close();
        }

        /// <summary>
        /// Return in the password box acts like Save, copying both entries before closing.
        /// </summary>
        private void pwb_PaswordEntry_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Return)
            {
                canceled = false;
                UserName = tb_UsernameEntry.Text;
                Password = pwb_PaswordEntry.Password;
                Close();
            }
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a left-button single click starts a window drag; double clicks are ignored.
            if (e.ChangedButton == MouseButton.Left)
                if (e.ClickCount != 2)
                    DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            canceled = true;
            this.Close();
        }
    }
}
