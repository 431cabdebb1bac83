using System;
using System.IO;
using System.Windows;

namespace Zenmedex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // a project file given at start-up (e.g. opened from Explorer) is opened by MainWindow
            if (e.Args.Length > 0 && e.Args[0].EndsWith(".512Proj", StringComparison.OrdinalIgnoreCase))
            {
                GlobalSettings.StartFromProjectFile = true;
                GlobalSettings.StartFromProjectFile_location = Path.GetFullPath(e.Args[0]);
            }

            MainWindow mainWindow = new MainWindow();
            mainWindow.Show();
            SplashScreen splashScreen = new SplashScreen();
            splashScreen.Owner = mainWindow;
            splashScreen.Show();
        }
    }
}
