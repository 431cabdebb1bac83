/*
 * Lets the user pick a project file, previews its name and version from the file's XML, and on
 * confirmation stores the file's name and folder in shared static settings that a second, static
 * class holds for the whole application. The constructor opens the file browser at once, so the
 * preview can be filled before the window appears. After the window closes, callers read
 * projectOpenedSuccess to learn whether an existing file was accepted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using Zenmedex.Dialogs;

namespace Zenmedex
{
    /// <summary>
    /// Interaction logic for OpenProjectDialog.xaml
    /// </summary>
    public partial class OpenProjectDialog : Window
    {
        /// <summary>
        /// Becomes true only when the Open button accepted an existing file; every other path
        /// leaves it false.
        /// </summary>
        public bool projectOpenedSuccess;
        public OpenProjectDialog()
        {
            this.projectOpenedSuccess = false;
            this.InitializeComponent();
            // Must run after InitializeComponent, because the browse handler writes to named
            // controls that exist only from then on.
            btn_browse_Click(this, new RoutedEventArgs());
        }

        private void btn_openproject_Click(object sender, RoutedEventArgs e)
        {
            String filename = this.tb_FolderLoc.Text;
            // Checks the text box rather than the browse result, so a typed path is accepted too;
            // a missing file keeps the window open for another try.
            if (!System.IO.File.Exists(filename))
            {
                this.projectOpenedSuccess = false;
                InfoMessage.Show("Project Path does not exist!", "Error", false);
                return;
            }
            
            this.projectOpenedSuccess = true;
            // For the path C:\Data\demo.512Proj this gives ProjectName "demo.512Proj", extension
            // kept, and ProjectPath "C:\Data".
            GlobalSettings.ProjectName = System.IO.Path.GetFileName(filename);
            GlobalSettings.ProjectPath = System.IO.Path.GetDirectoryName(filename);
            this.Close();
        }

        private void btn_cancel_Click(object sender, RoutedEventArgs e)
        {
            this.projectOpenedSuccess = false;
            this.Close();
        }

        private void btn_browse_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "Project Files|*.512Proj";
            if (openFileDialog.ShowDialog() == true)
            {
                this.tb_FolderLoc.Text = openFileDialog.FileName;
            }

            // If the file dialog is cancelled, the box keeps its earlier text, so a previous pick
            // is read again; an empty box skips the preview.
            if (this.tb_FolderLoc.Text == "")
            {
                return;
            }

            // read project file
            String filename = this.tb_FolderLoc.Text;
            if (!System.IO.File.Exists(filename))
            {
                return;
            }
            
            var xmlDoc = new System.Xml.XmlDocument();
            // With no resolver, loading fetches no external DTDs or entities named in the file.
            xmlDoc.XmlResolver = null;
            try
            {
                xmlDoc.Load(filename);
            }
            catch (Exception)
            {

            }
            // A failed load is swallowed above and leaves no root element, so this check is what
            // ends the preview for unreadable files.
            if (xmlDoc.DocumentElement == null)
            {
                return;
            }
            var projectName = xmlDoc.DocumentElement.SelectNodes("//ZenmedexProject/Project/ProjectName");
            if (projectName.Count > 0)
            {
                // Only the first match is shown; when the element is absent the label keeps its
                // previous text.
                this.txtb_projectName.Text = projectName[0].InnerText;
            }

            var projectVersion = xmlDoc.DocumentElement.SelectNodes("//ZenmedexProject/Project/ProjectVersion");
            if (projectVersion.Count > 0)
            {
                this.txtb_projectVersion.Text = projectVersion[0].InnerText;
            }

        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Double clicks are excluded so that only a single left press starts dragging the
            // borderless window.
            if (e.ChangedButton == MouseButton.Left && e.ClickCount != 2)
            {
                this.DragMove();
            }
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }


    }



    /// <summary>
    /// Holds application-wide state in static fields; ProjectName and ProjectPath are set by the
    /// dialog above.
    /// </summary>
    public static class GlobalSettings
    {
        public const string ProjectVersion = "1.0";
        public static string ProjectPath = "";
        public static string ProjectName = "";
        public static string ProjectDeviceLogin = "";
        public static string ProjectDevicePassword = "";
        public static string LastAuthToken = "";


        public static bool NewProjectCreationFlag = false;

        public static Zenmedex.objects_classes.DeviceDetails ConnectedDevice = new Zenmedex.objects_classes.DeviceDetails();
        public static bool ArbiterDeviceConnected = false; // set this to false if ArbiterDevice is Disconnected

        public static int selectedDevice = -1;
        public static object syncLock = new object();


        public static Zenmedex.Utilities.UDP_Liveview UDP_liveView = new Utilities.UDP_Liveview();

        public static bool StartFromProjectFile = false;
        public static String StartFromProjectFile_location = "";
        public static Zenmedex.objects_classes.ProjectFile projectFile = null;

        public static ViewModel viewModel = new ViewModel();

        public static Zenmedex.WND_FunctionGen.FunctionGen_VM FG_VM = new WND_FunctionGen.FunctionGen_VM();

        public static Zenmedex.WND_PreviewPlayback.PreviewPlayback_VM PP_VM = new WND_PreviewPlayback.PreviewPlayback_VM();
    }
}
