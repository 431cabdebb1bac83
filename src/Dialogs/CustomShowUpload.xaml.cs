/*
 * Lets the user pick a folder of .ns show files, lists the shows parsed from them, and uploads the
 * selected one over FTP into the connected Arbiter device's shows/ directory.
 * lb_ExtShowsUploadLib_SelectionChanged compares the selected show's ID with the IDs stored on the
 * device and sets _ShowIdInUse and _nextFreeShowID. btn_Upload_Click then either sends the file as
 * it is or first writes a copy under the free ID through CopyShowWithNewShowID. The overwrite
 * button instead replaces the device's show that has the same ID. After each upload a ShowFileInfo
 * entry is added to, or renamed in, the stored-show list.
 */
using Zenmedex.objects_classes;
using Zenmedex.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.IO;
using System.Runtime.CompilerServices;


namespace Zenmedex.Dialogs
{
    /// <summary>
    /// Interaction logic for CustomShowUpload.xaml
    /// </summary>
    public partial class CustomShowUpload : Window
    {        
        /// <summary>
        /// The window's DataContext, holding the detected shows, the selection, the folder and the
        /// button text and visibility that the handlers share, apart from the two fields below.
        /// </summary>
        private CustomShowUpload_VM _VM = new CustomShowUpload_VM();
        /// <summary>
        /// Set by the selection handler to the lowest ID from 1 to 255 not stored on the device
        /// when the selected show's ID is taken, and otherwise to the show's own ID; it is -1 when
        /// no ID is free.
        /// </summary>
        private int _nextFreeShowID;
        /// <summary>
        /// True when the selected show's ID is already on the device; it decides which branch
        /// btn_Upload_Click takes.
        /// </summary>
        private bool _ShowIdInUse;

        public CustomShowUpload()
        {
            InitializeComponent();
            DataContext = _VM;
            // Assigned from the global view model's ArbiterFileList; the upload handlers add their
            // new entries to this property.
            _VM.ArbiterStoredShows = GlobalSettings.viewModel.ArbiterFileList;
        }

        private void TitleBar_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only a single left-button press drags the window; double clicks are excluded from
            // DragMove.
            if (e.ChangedButton == MouseButton.Left)
                if (e.ClickCount != 2)
                    DragMove();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btn_SelectFolder_Click(object sender, RoutedEventArgs e)
        {
            string folderDir;
            using (var fbd = new FolderBrowserDialog())
            {
                // The dialog result is ignored; an empty SelectedPath is what signals that no
                // folder was chosen.
                fbd.ShowDialog();
                folderDir = fbd.SelectedPath;
            }
            if (folderDir == "")
                return;//user hit cancel
            _VM.ShowDir = folderDir;
            // Only .ns files directly in the chosen folder are listed, so the temp subfolder used
            // by uploads is not searched.
            string[] directLocs = System.IO.Directory.GetFiles(folderDir, "*.ns");

            // The previous folder's shows are dropped first; a file whose header fails Int32.Parse
            // throws out of importArbiterShow and ends the loop.
            _VM.DetectedShows.Clear();
            foreach (string sLoc in directLocs)
            {
                Show show = new Show();
                show.importArbiterShow(sLoc);
                _VM.DetectedShows.Add(show);
            }
            // Makes the list box re-read its items after the collection changed.
            lb_ExtShowsUploadLib.Items.Refresh();

        }

        private void btn_Upload_Click(object sender, RoutedEventArgs e)
        {
            // Checks the global connection flag so that no FTP attempt is made while the device is
            // known to be disconnected.
            if (!GlobalSettings.ArbiterDeviceConnected)
            {
                InfoMessage.Show("Connection To Arbiter is Lost\nClose this window and try to reconnect","Network Error");
                return;
            }
            // The wait cursor is cleared on each FTP error return and again at the end.
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            if (_ShowIdInUse)
            {
                // Branch for an ID clash: the show is rewritten under _nextFreeShowID in
                // ShowDir\temp and that copy is uploaded, leaving the user's file as it was.
                // Example: show 7 clashes and 3 is free, so ShowDir\7.ns is copied to temp\3.ns,
                // which is the file uploaded.
                if (!System.IO.Directory.Exists(_VM.ShowDir + "\\temp\\"))
                    System.IO.Directory.CreateDirectory(_VM.ShowDir + "\\temp\\");
                // The source path assumes the file is named after its show ID, as
                // exportShowToArbiterShow names it.
                string sShowLoc = _VM.ShowDir + "\\" + _VM.ShowSelected.showID.ToString() + ".ns";
                string sShowLocTemp = _VM.ShowDir + "\\temp\\" + _nextFreeShowID.ToString() + ".ns";
                CopyShowWithNewShowID(_nextFreeShowID, _VM.ShowSelected, sShowLoc, sShowLocTemp);
                string sTempShowFileName = _nextFreeShowID.ToString() + ".ns";

                NetFTP ftpClient = new NetFTP(GlobalSettings.ConnectedDevice.ipAddress);
                ftpClient.setCurrentDir("shows/");
                ftpClient.setCreds(GlobalSettings.ProjectDeviceLogin, GlobalSettings.ProjectDevicePassword);
                string ftpError = ftpClient.upload(_VM.ShowDir + "\\temp\\", sTempShowFileName);
                if (ftpError != null)
                {
                    Mouse.OverrideCursor = null;
                    InfoMessage.Show("FTP:" + ftpError, "Error");
                    return;
                }

                InfoMessage.Show("Show uploaded with ID:" + _nextFreeShowID.ToString(), "Info");
                // The temporary copy is deleted only after a successful upload.
                System.IO.File.Delete(sShowLocTemp);

                ShowFileInfo finfo = new ShowFileInfo();
                finfo.Name =_nextFreeShowID.ToString() +"-"+ _VM.ShowSelected.showName;
                finfo.ID = _nextFreeShowID.ToString();
                _VM.ArbiterStoredShows.Add(finfo);
            }
            else
            {
                // No clash: ShowDir\<showID>.ns is uploaded under its own name.
                string sShowFileName = _VM.ShowSelected.showID.ToString() + ".ns";

                NetFTP ftpClient = new NetFTP(GlobalSettings.ConnectedDevice.ipAddress);
                ftpClient.setCurrentDir("shows/");
                ftpClient.setCreds(GlobalSettings.ProjectDeviceLogin, GlobalSettings.ProjectDevicePassword);
                string ftpError = ftpClient.upload(_VM.ShowDir + "\\", sShowFileName);
                if (ftpError != null)
                {
                    Mouse.OverrideCursor = null;
                    InfoMessage.Show("FTP:" + ftpError, "Error");
                    return;
                }

                ShowFileInfo finfo = new ShowFileInfo();
                finfo.Name = _VM.ShowSelected.showID.ToString() + "-" + _VM.ShowSelected.showName;
                finfo.ID = _VM.ShowSelected.showID.ToString();
                _VM.ArbiterStoredShows.Add(finfo);
                InfoMessage.Show("Show uploaded!", "Info");
            }
            Mouse.OverrideCursor = null;
            lb_ExtShowsUploadLib_SelectionChanged(null, null); //the uploaded ID is now in use: work out the next free one
        }

        //shows stored on arbiter must have a unique ID
        //so we copy to a temp folder changing the ID if it matches a stored one
        private void CopyShowWithNewShowID(int newID, Show show, string SrcShowLoc, string DestShowLoc)
        {
           // Re-reading the source header sets showID and StepDataIdx to what the file on disk
           // holds before they are used below; this changes the passed Show object itself.
           show.importArbiterShow(SrcShowLoc);
           byte[] AllData = System.IO.File.ReadAllBytes(SrcShowLoc);
            
           FileStream fstream = System.IO.File.Open(DestShowLoc, FileMode.Create);
           BinaryWriter bw = new BinaryWriter(fstream, Encoding.ASCII);

            // These two comment lines match the ones exportShowToArbiterShow writes, so only the
            // ID field can change the header length.
            string sHeader = "#ShowName|ShowID|MEMusuage|DMXStart|DMXFoot|SHOWLength|Priority|Type|DataIdx\n";
            sHeader += "#fade_MSB|fade_LSB|Wait_MSB|Wait_LSB|Channale_vals\n";

            //after we find an the dataidx of the new data string
            //it will most likely change from original loaction. the difference is 
            //from the length of the ShowID field
            int oldDataIdx = show.StepDataIdx; //exportShowToArbiterShow wrote the step data at exactly this index
            // Example: renaming ID 7 to 12 adds one character, so a data index of 120 becomes 121;
            // renaming 12 to 3 takes one away.
            show.StepDataIdx += newID.ToString().Length - show.showID.ToString().Length;

            string sDataInfo = "$" + show.showName;
            sDataInfo += "$" + newID.ToString();
            sDataInfo += "$" + show.memoryUsed.ToString();
            sDataInfo += "$" + show.DmxStart.ToString();
            sDataInfo += "$" + show.DmxFootprint.ToString();
            sDataInfo += "$" + show.showLength.ToString();
            sDataInfo += "$" + show.showPriority.ToString();
            sDataInfo += "$" + show.showTypeChars[show.showType];
            // The same four-digit zero-padded width that exportShowToArbiterShow writes, so the
            // index field itself adds no length change.
            sDataInfo += "$" + show.StepDataIdx.ToString("0000");
            sDataInfo += "$\n";

            byte[] buf_Header = System.Text.Encoding.ASCII.GetBytes(sHeader + sDataInfo);
            bw.Write(buf_Header);

            // Copies the step records unchanged, from the old offset to the end of the file,
            // directly after the new header.
            bw.Write(AllData, oldDataIdx, AllData.Length - oldDataIdx);
            fstream.Close();
        }

        private void lb_ExtShowsUploadLib_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Nothing to check until a show is selected; the null sender and args passed by the
            // upload handler are never read.
            if (_VM.ShowSelected == null)
                return;
            bool ExistsOnArbiter = false;
            List<string> ArbiterShowIDs = new List<string>();
            
            // IDs are compared as text, so the device list's IDs must be in the plain decimal form
            // that int.ToString gives.
            foreach (ShowFileInfo fInfo in GlobalSettings.viewModel.ArbiterFileList)
            {
                if (fInfo.ID == _VM.ShowSelected.showID.ToString())                
                    ExistsOnArbiter = true;
                ArbiterShowIDs.Add(fInfo.ID);
            }

            if (ExistsOnArbiter)
            {
                _nextFreeShowID = -1;
                // Linear search for the smallest unused ID from 1 to 255; for example, stored IDs
                // 1, 2 and 4 give 3.
                for (int i = 1; i < 256; i++)
                {
                    bool bUsed = false;
                    foreach (string ID in ArbiterShowIDs)
                    {
                        if (i.ToString() == ID)
                            bUsed = true;
                    }
                    if (!bUsed)
                    {
                        _nextFreeShowID = i;
                        break;
                    }
                }
                // When all 255 IDs are taken, this returns before the button text and _ShowIdInUse
                // are updated, so they keep their values from the previous selection.
                if (_nextFreeShowID == -1)
                {
                    InfoMessage.Show("No Free IDs on arbiter", "Info");
                    return;
                }
                _VM.UploadBtnContent = "Upload Show\n( With New ID:" + _nextFreeShowID.ToString() + " )";
                // The overwrite option is shown only while the ID clashes.
                _VM.OverwriteVisibility = "visiable";
                _ShowIdInUse = true;
            }
            else
            {
                _VM.UploadBtnContent = "Upload Show";
                _VM.OverwriteVisibility = "hidden";
                // With no clash the show keeps its own ID.
                _nextFreeShowID = _VM.ShowSelected.showID;
                _ShowIdInUse = false;
            }
        }

        private void btn_UploadOverwrite_Click(object sender, RoutedEventArgs e)
        {
            // Continues only when the confirmation dialog returns true.
            if (InfoMessage.Show("Overwrite?\nWarning This will overwrite show stored on Arbiter\nStored show Will Be Deleted!", "Warning", true) != true)
                return;
            // Uploads the unmodified file under its existing ID, replacing the device's copy of
            // the show with that ID.
            string sShowFileName = _VM.ShowSelected.showID.ToString() + ".ns";

            NetFTP ftpClient = new NetFTP(GlobalSettings.ConnectedDevice.ipAddress);
            ftpClient.setCurrentDir("shows/");
            ftpClient.setCreds(GlobalSettings.ProjectDeviceLogin, GlobalSettings.ProjectDevicePassword);
            string ftpError = ftpClient.upload(_VM.ShowDir + "\\", sShowFileName);
            if (ftpError != null)
            {
                InfoMessage.Show("FTP:" + ftpError, "Error");
                return;
            }

            // Only the stored entry's name changes, because its ID stays the same.
            foreach (ShowFileInfo fInfo in _VM.ArbiterStoredShows)
            {
                if (fInfo.ID == _VM.ShowSelected.showID.ToString())
                    fInfo.Name = _VM.ShowSelected.showID.ToString() + "-" + _VM.ShowSelected.showName;
            }
            lb_DeviceShowList.Items.Refresh();
            InfoMessage.Show("Show uploaded!", "Info");
        }

        private void lb_DeviceShowList_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marking the preview event as handled stops mouse presses from reaching the device
            // list, so its selection cannot be changed by clicking.
            e.Handled = true;
        }
    }
}
