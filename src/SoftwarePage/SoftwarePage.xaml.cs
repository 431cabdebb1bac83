/*
 * Lets the user update a connected device's firmware. On load it asks the device for its current
 * version through an HTTP CGI call and shows the update steps. Two file pickers store the paths of
 * a .bin image and a .txt info file. Upload sends both files to the device's /FIRMWARE/ folder
 * over FTP, and Reboot sends a reboot request that carries the last auth token. The two path
 * fields are the only state shared between the pickers and the upload handler, so a file must be
 * picked before Upload does anything, and the steps text asks for Reboot only after the upload.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Zenmedex.Dialogs;
using Zenmedex.Utilities;
using Microsoft.Win32;
using System.IO;
using System.Xml;

namespace Zenmedex.SoftwarePage
{
    /// <summary>
    /// Interaction logic for SoftwarePage.xaml
    /// </summary>
    public partial class SoftwarePage : Page
    {
        /// <summary>
        /// Set only by the file pickers and read by Upload; both stay null until a pick succeeds.
        /// </summary>
        private string binaryLocation;
        private string BinInfoLocation;

        public SoftwarePage()
        {
            InitializeComponent();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            NetHTTPCGI netHTTPCGI = new (GlobalSettings.ConnectedDevice.ipAddress);
            // The reply is parsed as XML, and the text of its first DATA element is taken as the
            // version; with no DATA element the version box keeps its old text.
            string res = netHTTPCGI.MakeCGICall("getversion.cgi",null,null);
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(res);
            XmlNodeList versionNumbers = doc.GetElementsByTagName("DATA");
            if (versionNumbers.Count > 0)
                txtbox_firmwareVersion.Text = versionNumbers[0].InnerText;

            txblk_instructions.Text = "To flash new Firmware to the arbiter; \n WARNING! Do not power off device when flashing - Flashing is signifyed with \"Flashing...\" on the display\n 1. Make sure connection is active to the Arbiter.\n 2. locate the firmware binary \n 3. Locate the firmware info\n 4. Press Upload to transfer firmware to Arbiter's SD card.\n 5. Press Reboot To start the firmware update process. \n 6. Wait 5 min for arbiter to perfom its update and attempt to reconnect\n Note: if Arbiter debug display is visable the seqence should be as follows \"Bootloader\" -> \"Flashing...\" -> \"Loading App\"";
        }

        private void btn_openBinary_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "BIN |*.bin";
            if (openFileDialog.ShowDialog() == true)
            {
                txtbox_binaryLoc.Text = openFileDialog.FileName;
                binaryLocation = openFileDialog.FileName;
            }
        }

        private void btn_uploadBinary_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens until a binary is picked, and the info file is sent only after the
            // binary upload returns no error.
            if (string.IsNullOrEmpty(binaryLocation)) return;
            FileInfo fileInfo = new FileInfo(binaryLocation);
            NetFTP net = new NetFTP (GlobalSettings.ConnectedDevice.ipAddress);
            net.setCurrentDir("/FIRMWARE/");
            net.setCreds(GlobalSettings.ProjectDeviceLogin, GlobalSettings.ProjectDevicePassword);
            // upload takes the folder and the file name separately, so the folder gets a trailing
            // backslash; a non-null return is the error text.
            string ftpError = net.upload(fileInfo.DirectoryName + "\\", fileInfo.Name);
            if (ftpError != null)
            {
                InfoMessage.Show("FTP:" + ftpError, "Error", false);
                return;
            }

            // The info file is optional: without one, only the binary is sent.
            if (string.IsNullOrEmpty(BinInfoLocation)) return;
            FileInfo infoFileInfo = new FileInfo(BinInfoLocation);
            ftpError = net.upload(infoFileInfo.DirectoryName + "\\", infoFileInfo.Name);
            if (ftpError != null)
                InfoMessage.Show("FTP:" + ftpError, "Error", false);

        }

        private void btn_rebootArbiter_Click(object sender, RoutedEventArgs e)
        {
            NetHTTPCGI netHTTPCGI = new(GlobalSettings.ConnectedDevice.ipAddress);

            // fields and values are paired by position, giving flg=REBOOT and tkn set to the last
            // auth token; the reply is not read.
            List<string> fields = new List<string>();
            fields.Add("flg");
            fields.Add("tkn");

            List<string> values = new List<string>();
            values.Add("REBOOT");
            values.Add(GlobalSettings.LastAuthToken);

            netHTTPCGI.MakeCGICall("reboot.cgi", fields, values);
        }

        private void btn_openInfo_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "txt |*.txt";
            if (openFileDialog.ShowDialog() == true)
            {
                txtbox_infoLoc.Text = openFileDialog.FileName;
                BinInfoLocation = openFileDialog.FileName;
            }
        }
    }
}
