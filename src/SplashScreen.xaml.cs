/*
 * Shows a splash window that takes its icon from a packaged application resource, displays a fixed
 * version string, and closes itself when the close button's click handler runs.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System;
using System.IO;
using System.Windows.Threading;

namespace Zenmedex
{
    /// <summary>
    /// Interaction logic for SplashScreen.xaml
    /// </summary>
    public partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            InitializeComponent();
            // The relative URI is resolved as an application resource and decoded into the window
            // icon.
            Icon= BitmapFrame.Create(Application.GetResourceStream(new Uri("Visual Assets\\logomark-colour-clearspace.png", UriKind.RelativeOrAbsolute)).Stream);
            // The version text is a literal, so it must be edited here by hand.
            txtBlk_version.Text ="0.6.0";
            
        }

        private void btnClose_Click(object _sender, RoutedEventArgs _e)
        {
            Close();
        }
    }
}
