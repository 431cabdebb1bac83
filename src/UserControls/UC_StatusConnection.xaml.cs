/*
 * Shows whether the device at a given address is reachable and raises ConnectionTimeout when it
 * stops answering. setConnOk stores the address and turns checking on, and a thread-pool timer
 * then pings the address every 3 seconds with a 2 second timeout. The first failed ping switches
 * the icon, raises the event on the UI thread and turns checking off, so the event fires once
 * until setConnOk is called again. dispose stops the timer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Threading;
using System.Net;
using System.Net.NetworkInformation;

namespace Zenmedex.UserControls
{
    /// <summary>
    /// Interaction logic for UC_StatusConnection.xaml
    /// </summary>
    public partial class UC_StatusConnection : UserControl
    {
        private Timer timer;
        private IPAddress HostIP;
        /// <summary>
        /// volatile because the UI thread writes it while timer callbacks read it.
        /// </summary>
        volatile bool ConnectionActive;
        private EventArgs e = null;
        public event EventHandler ConnectionTimeout;

        public UC_StatusConnection()
        {
            InitializeComponent();
            ConnectionActive = false;
            // The first tick comes after 3 s and then every 3 s, on thread-pool threads, until
            // dispose.
            timer = new Timer(this.CheckConnection, null, 3000, 3000);
        }

        public void setConnOk(IPAddress HostIP)
        {
            img_ConOK.Visibility = System.Windows.Visibility.Visible;
            img_ConNotOK.Visibility = System.Windows.Visibility.Hidden;
            this.HostIP = HostIP;
            ConnectionActive = true;
        }
        public void setConnNotOk()
        {
            img_ConOK.Visibility = System.Windows.Visibility.Hidden;
            img_ConNotOK.Visibility = System.Windows.Visibility.Visible;
            ConnectionActive = false;
        }
        public void dispose()
        {
            if (timer != null)
            {
                timer.Dispose();
            }
        }

        private void CheckConnection(object sender)
        {


            // Ticks do nothing until setConnOk has been called, and again after a timeout.
            if (!ConnectionActive) return;

            bool PingSuccess = false;
            // The lock keeps overlapping ticks from pinging and updating state at the same time.
            lock (this)
            {
            
                // A PingException leaves PingSuccess false, so it counts as a failed ping.
                try
                {
                    using (var ping = new Ping())
                    {
                        PingSuccess = (ping.Send(HostIP, 2000).Status == IPStatus.Success);
                    }
                }
                catch (PingException)
                {
                }

                if (!PingSuccess)
                {
                    if (ConnectionActive)
                    {
                        // UI elements are touched only through the dispatcher; Invoke waits for
                        // the UI thread before ConnectionActive is cleared.
                        this.Dispatcher.Invoke(() =>
                        {
                            img_ConOK.Visibility = System.Windows.Visibility.Hidden;
                            img_ConNotOK.Visibility = System.Windows.Visibility.Visible;
                            ConnectionTimeout?.Invoke(this, e);
                        });
                        ConnectionActive = false;
                    }
                    return;
                }
                else
                {
                    // Each successful ping shows the OK icon again.
                    this.Dispatcher.Invoke(() =>
                    {
                        img_ConOK.Visibility = System.Windows.Visibility.Visible;
                        img_ConNotOK.Visibility = System.Windows.Visibility.Hidden;
                    });
                }

                
            }
            

        }

    }
}
