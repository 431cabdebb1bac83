using System.Net;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zenmedex.Utilities;

namespace Zenmedex.Dialogs
{
    public partial class ManualConnect
    {
        public ManualConnect() {
            InitializeComponent();
        }

        /// <summary>
        ///     Pings the Host name or Address to confirm device exists on same NETWORK
        /// </summary>
        /// <param name="nameOrAddress">The Host name or Address of the device</param>
        /// <returns>Results of confirmation</returns>
        public bool PingHost(string nameOrAddress) {
            bool pingable = false;
            Ping pinger = null;

            // Ping.Send throws ArgumentNullException or ArgumentException for null or empty input,
            // which the PingException catch below would not handle, so these cases return false
            // before any ping.
            if (nameOrAddress == null) {
                return false;
            }
            if (nameOrAddress == "") {
                return false;
            }

            try {
                pinger = new Ping();
                // Send blocks the calling (UI) thread until a reply or its default timeout, so the
                // two calls in btn_Connect_Click can stall the dialog for two timeouts.
                PingReply reply = pinger.Send(nameOrAddress);
                pingable = reply.Status == IPStatus.Success;
                // ip is only written on success, so a failed ping leaves the previous value.
                if (pingable) { ip = reply.Address; }
            }
            catch (PingException) {
                // Discard PingExceptions and return false;
            }
            finally {
                if (pinger != null) {
                    pinger.Dispose();
                }
            }
            return pingable;
        }

        public bool DevicePingable = false;
        public IPAddress ip;

        /// <summary>
        ///     Allow the user to drag the window by it's "TitleBar" element
        /// </summary>
        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e) {
            // DragMove throws InvalidOperationException unless the left mouse button is down.
            if (e.ChangedButton == MouseButton.Left) {
                if (e.ClickCount != 2) {
                    DragMove();
                }
            }
        }

        /// <summary>
        ///     Allow user to close the window with "X" button in TitleBar
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        ///     Ping Device Name and IPAddress fields to determine if name or ip address points to a valid device
        /// </summary>
        private void btn_Connect_Click(object sender, RoutedEventArgs e) {
            using (new WaitCursor()) {
                // Ping device with both Name and IP address
                if (PingHost(tb_DeviceName.Text)) { DevicePingable = true; }
                // This runs after the name ping, so when both answer, ip holds the address from
                // this reply.
                if (PingHost(tb_IPAddress.Text)) { DevicePingable = true; }

                // Device was not found, notify user and abort
                if (!DevicePingable) {
                    InfoMessage.Show("Device not Found", "Network Error", false);
                    return;
                }
            }

            // Close window since device was found
            Close();
        }

        /// <summary>
        ///     Allow user to cancel ManualConnect Dialog
        /// </summary>
        private void btn_Cancel_Click(object sender, RoutedEventArgs e) {
            Close();
        }

        /// <summary>
        ///     Prevent invalid characters from being written to the Device Name field
        /// </summary>
        private void tb_DeviceName_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            bool allow = true;

            // Only allow AlphaNumeric, Whitespace & Comma Characters
            System.Text.RegularExpressions.Regex regex = new("^[a-zA-Z0-9\\s,]*$");
            if (!regex.IsMatch(e.Text))
                allow = false;

            // Don't allow more than 10 characters to be written in Name field
            if (tb_DeviceName.Text.Length > 9)
                allow = false;

            if (!allow)
                e.Handled = true;
        }

        /// <summary>
        ///     Allow the user to press the Enter key to accept the dialog
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e) {
            // Enter was pressed
            if (e.Key == Key.Enter) {
                // Passing null sender and args works because btn_Connect_Click uses neither.
                btn_Connect_Click(null, null);
            }
        }

        /// <summary>
        ///     Prevent invalid characters from being written to the IPAddress field
        /// </summary>
        private void tb_IPAddress_PreviewTextInput(object sender, TextCompositionEventArgs e) {
            bool allow = true;

            // Only allow "." and Numeric Characters
            System.Text.RegularExpressions.Regex regex = new("^[0-9.]*$");
            if (!regex.IsMatch(e.Text))
                allow = false;
            // Don't allow more than 15 characters to be written in IPAddress field
            if (tb_IPAddress.Text.Length > 14)
                allow = false;

            if (!allow)
                e.Handled = true;
        }
    }// ManualConnect class
}// Namespace
