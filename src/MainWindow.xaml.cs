/*
 * Main shell that holds the project's pages in one frame, with the menus to create, open and save
 * a project and to connect to a device. Creating or opening a project fills
 * GlobalSettings.projectFile, and LoadProject then copies its fittings and shows into the shared
 * ViewModel, rebuilds every page and enables the menus. Connect sets the connected device, the
 * live view's target address and the login in use, and the Upload and Software menus require that
 * connection. A connection timeout undoes the device part, and the frame keeps no back history.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Navigation;
using Zenmedex.Dialogs;
using Zenmedex.objects_classes;
using Zenmedex.Utilities;

namespace Zenmedex
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Each page is made anew by every LoadProject and is null until the first one.
        /// </summary>
        private HomePage.HomePage homePage;
        private FittingConfig fittingConfig;
        private ShowsCreation showsCreation;
        private ShowUploadPage.ShowUpload showUpload;
        private SoftwarePage.SoftwarePage softwarePage;

        public MainWindow()
        {
            InitializeComponent();
            // Pages bound through this window all share this one ViewModel from GlobalSettings.
            DataContext = GlobalSettings.viewModel;

            // App sets this when the first start-up argument ends in .512Proj; the full path is
            // split into name and folder because OpenProject combines them again.
            if (GlobalSettings.StartFromProjectFile)
            {
                GlobalSettings.ProjectName = Path.GetFileName(GlobalSettings.StartFromProjectFile_location);
                GlobalSettings.ProjectPath = Path.GetDirectoryName(GlobalSettings.StartFromProjectFile_location);
                OpenProject();
            }
        }

        #region Project

        private void mi_NewProject_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog saveFileDialog = new Microsoft.Win32.SaveFileDialog();
            saveFileDialog.Filter = "Project Files|*.512Proj";
            // ShowDialog gives null or false on cancel; only true goes on.
            if (saveFileDialog.ShowDialog() != true)
                return;

            string filename = saveFileDialog.FileName;
            // The file name with its extension becomes ProjectName, while the ProjectFile itself
            // is named without the extension.
            GlobalSettings.ProjectName = Path.GetFileName(filename);
            GlobalSettings.ProjectPath = Path.GetDirectoryName(filename);
            GlobalSettings.projectFile = new ProjectFile(Path.GetFileNameWithoutExtension(filename));
            GlobalSettings.projectFile.NewProject(filename);
            LoadProject();
        }

        private void mi_OpenProject_Click(object sender, RoutedEventArgs e)
        {
            OpenProjectDialog openProjectDialog = new OpenProjectDialog();
            openProjectDialog.Owner = this;
            openProjectDialog.ShowDialog();
            // Only a dialog that reports success leads to OpenProject, which takes the location
            // from GlobalSettings.ProjectName and ProjectPath.
            if (openProjectDialog.projectOpenedSuccess)
                OpenProject();
        }

        /// <summary>
        ///     Opens the project file at GlobalSettings.ProjectPath/ProjectName and takes its login
        /// </summary>
        private void OpenProject()
        {
            ProjectFile projectFile = new ProjectFile(GlobalSettings.ProjectName);
            // A file that cannot be read raises ProjectFileErrorException; its message is shown
            // and GlobalSettings.projectFile keeps the previously loaded project, because it is
            // replaced only after a successful read.
            try
            {
                projectFile.OpenProject(Path.Combine(GlobalSettings.ProjectPath, GlobalSettings.ProjectName));
            }
            catch (ProjectFileErrorException ex)
            {
                InfoMessage.Show(ex.Message, "Error");
                return;
            }
            GlobalSettings.projectFile = projectFile;
            if (projectFile.ProjectDeviceLogin != "")   // a project saved without a login keeps the one in use
            {
                GlobalSettings.ProjectDeviceLogin = projectFile.ProjectDeviceLogin;
                GlobalSettings.ProjectDevicePassword = projectFile.ProjectDevicePassword;
            }
            LoadProject();
        }

        /// <summary>
        ///     Copies the project's fittings and shows into the ViewModel and makes the pages that read them
        /// </summary>
        private void LoadProject()
        {
            // the old project's preview and function generator windows close first: they hold its map and wave rows
            foreach (Window window in Application.Current.Windows)
                if (window is WND_PreviewPlayback.PreviewPlayback || window is WND_FunctionGen.FunctionGen)
                    window.Close();

            ViewModel VM = GlobalSettings.viewModel;
            // The step index is cleared first, then the show index; clearing the show sets the
            // selected show to null before list_Steps becomes null, so the old show keeps its
            // steps.
            VM.List_Steps_selIdx = -1;
            VM.List_Shows_selIdx = -1;
            // The collections are cleared and refilled rather than replaced, so bindings keep the
            // same ObservableCollection instances.
            VM.List_Fittings.Clear();
            foreach (FittingDetails fitting in GlobalSettings.projectFile.fittings)
                VM.List_Fittings.Add(fitting);
            VM.list_Shows.Clear();
            foreach (Show show in GlobalSettings.projectFile.shows)
                VM.list_Shows.Add(show);
            // the Shows page selects show 1 and sets its DMX range from isEnabled: make that show 1's own
            if (VM.list_Shows.Count > 0)
                foreach (FittingDetails fitting in VM.List_Fittings)
                    fitting.isEnabled = VM.list_Shows[0].IsFittingEnabled(fitting.UID);
            // The Shows tab is enabled only when the project has at least one fitting.
            VM.TabEnable_ShowCreation = VM.List_Fittings.Count > 0;

            // the old ShowsCreation's live view would outlive the page that stops it
            if (GlobalSettings.UDP_liveView.IP_address != null)
                GlobalSettings.UDP_liveView.stop();

            // the old pages let go of the ViewModel, or the old Shows page takes the new one's fitting controls
            foreach (FrameworkElement page in new FrameworkElement[] { homePage, fittingConfig, showsCreation, showUpload })
                if (page != null)
                    page.DataContext = null;

            homePage = new HomePage.HomePage();
            fittingConfig = new FittingConfig();
            showsCreation = new ShowsCreation();
            // ShowsCreation made a new UDP_Liveview
            GlobalSettings.UDP_liveView.IP_address = GlobalSettings.ArbiterDeviceConnected ? GlobalSettings.ConnectedDevice.ipAddress : null;
            showUpload = new ShowUploadPage.ShowUpload();
            softwarePage = new SoftwarePage.SoftwarePage();

            // These menus are enabled only here, once GlobalSettings.projectFile and the pages
            // exist for their handlers.
            mi_SaveProject.IsEnabled = true;
            mi_Home.IsEnabled = true;
            mi_Fittings.IsEnabled = true;
            mi_Upload.IsEnabled = true;
            mi_Software.IsEnabled = true;
            frm_Main.Navigate(homePage);
        }

        private void mi_SaveProject_Click(object sender, RoutedEventArgs e)
        {
            // The login in use, which Connect may have changed, is copied into the project before
            // it is written.
            GlobalSettings.projectFile.ProjectDeviceLogin = GlobalSettings.ProjectDeviceLogin;
            GlobalSettings.projectFile.ProjectDevicePassword = GlobalSettings.ProjectDevicePassword;
            GlobalSettings.projectFile.SaveProject();
        }

        #endregion

        #region Device

        private void mi_Connect_Click(object sender, RoutedEventArgs e)
        {
            ManualConnect manualConnect = new ManualConnect();
            manualConnect.Owner = this;
            manualConnect.ShowDialog();
            // If the device did not answer the dialog's check, the connection state is left
            // unchanged.
            if (!manualConnect.DevicePingable)
                return;

            GlobalSettings.ConnectedDevice = new DeviceDetails
            {
                deviceName = manualConnect.tb_DeviceName.Text != "" ? manualConnect.tb_DeviceName.Text : "Manual Connect",
                ipAddress = manualConnect.ip
            };
            // The Upload and Software menus check this flag before navigating.
            GlobalSettings.ArbiterDeviceConnected = true;
            GlobalSettings.UDP_liveView.IP_address = manualConnect.ip;
            uc_StatusConnection.setConnOk(manualConnect.ip);
            txtb_ConnectedDevice.Text = GlobalSettings.ConnectedDevice.ToString();

            // asked at each Connect, so a mistyped login can be corrected; Cancel keeps the current one
            CredentialsInput credentialsInput = new CredentialsInput();
            credentialsInput.Owner = this;
            // The field is prefilled with the current login name.
            credentialsInput.tb_UsernameEntry.Text = GlobalSettings.ProjectDeviceLogin;
            credentialsInput.ShowDialog();
            if (!credentialsInput.canceled)
            {
                GlobalSettings.ProjectDeviceLogin = credentialsInput.UserName;
                GlobalSettings.ProjectDevicePassword = credentialsInput.Password;
            }
        }

        /// <summary>
        /// Undoes what mi_Connect_Click set when the status control reports a timeout; clearing the
        /// address stops LoadProject from stopping the live view again.
        /// </summary>
        private void uc_StatusConnection_ConnectionTimeout(object sender, EventArgs e)
        {
            GlobalSettings.ArbiterDeviceConnected = false;
            GlobalSettings.UDP_liveView.stop();
            GlobalSettings.UDP_liveView.IP_address = null;
            uc_StatusConnection.setConnNotOk();
            txtb_ConnectedDevice.Text = "";
        }

        #endregion

        #region Navigation

        private void mi_Home_Click(object sender, RoutedEventArgs e)
        {
            frm_Main.Navigate(homePage);
        }

        private void mi_Fittings_Click(object sender, RoutedEventArgs e)
        {
            frm_Main.Navigate(fittingConfig);
        }

        private void mi_Shows_Click(object sender, RoutedEventArgs e)
        {
            frm_Main.Navigate(showsCreation);
        }

        private void mi_Upload_Click(object sender, RoutedEventArgs e)
        {
            // Upload and Software work against the connected device, so without a connection an
            // error is shown and the current page stays.
            if (!GlobalSettings.ArbiterDeviceConnected)
            {
                InfoMessage.Show("No Arbiter connected\nUse Device > Connect first", "Error");
                return;
            }
            frm_Main.Navigate(showUpload);
        }

        private void mi_Software_Click(object sender, RoutedEventArgs e)
        {
            if (!GlobalSettings.ArbiterDeviceConnected)
            {
                InfoMessage.Show("No Arbiter connected\nUse Device > Connect first", "Error");
                return;
            }
            frm_Main.Navigate(softwarePage);
        }

        // no way back to pages passed (e.g. Upload after the device is lost, or an old project's pages)
        private void frm_Main_Navigated(object sender, NavigationEventArgs e)
        {
            frm_Main.RemoveBackEntry();
        }

        #endregion

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            uc_StatusConnection.dispose();
        }
    }
}
