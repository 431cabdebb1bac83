using Zenmedex.Dialogs;
using Zenmedex.objects_classes;
using Zenmedex.Utilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;


using System.Xml;
using System.Net;
using System.IO;
using System.Net.Sockets;
using System.Threading;

using System.Collections.ObjectModel;
using Zenmedex.Properties;
using System.Windows.Threading;

namespace Zenmedex.ShowUploadPage
{
    /// <summary>
    /// Interaction logic for showupload.xaml
    /// </summary>
    public partial class ShowUpload : Page
	{
        private ViewModel VM;
        private Thread showNameReader; //the reader thread of the latest refresh: only it adds its shows to the list
        public ShowUpload()
        {
            InitializeComponent();
            init_page();
        }
        private void init_page()
        {
            VM = GlobalSettings.viewModel;
            this.DataContext = VM; //Apply ViewMode

            //init the arbiter show list and clear it 
            if (VM.ArbiterFileList == null)
                VM.ArbiterFileList = new ObservableCollection<ShowFileInfo>();

            VM.ArbiterFileList.Clear();

        }

        /// <summary>
        /// Runs on the UI thread: the Showlist.cgi call, the half-second pause and the FTP listing
        /// (up to 10 s) all block it. Only the show-name lookups run on a separate thread.
        /// </summary>
        private void refreshDeviceShowList()
        {
            //Open A FTP to the class A and list the Shows Dir.
            //Each File is a ID.

            //to Get The Show Name we need to issue a http request to the 
            // dev at the CGI : http://[ip]/queryShowName.cgi?a=[id]&t=[authkey]
            //Where [a] = the ID and [t] is the auth key

            //Thus List of IDs extracted from FTP - Need to convert to list of SHOWS


            //RESET THE UI
            AribiterFileLoadingdisplay.Visibility = Visibility.Visible;
            GlobalSettings.viewModel.ArbiterFileList.Clear();
            // Clearing this before a new reader starts means any reader still running from an
            // earlier refresh fails its check in readShowNames, so its late results are dropped.
            showNameReader = null;

            string ip = GlobalSettings.ConnectedDevice.ipAddress.ToString() ;

            NetHTTPCGI cgi = new NetHTTPCGI(  ip );
            List<string> varnames = new List<string>();
            List<string> vars = new List<string>();
            varnames.Add("FORCE"); vars.Add("TRUE");
            varnames.Add("t"); vars.Add("0");
            // The reply is not used. The pause below is the only gap between this call and the FTP
            // listing.
            cgi.MakeCGICall("Showlist.cgi" , varnames, vars);

            System.Threading.Thread.Sleep(500);
        
            FtpWebRequest? ftpRequest = (FtpWebRequest)FtpWebRequest.Create("ftp://" + ip + "/Shows/");
            ftpRequest.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
            ftpRequest.UseBinary = true;
            ftpRequest.Timeout = 10000;
            ftpRequest.Credentials = new NetworkCredential(GlobalSettings.ProjectDeviceLogin, GlobalSettings.ProjectDevicePassword);

            try
            {
                //Read the FTP Response
                    FtpWebResponse? response = (FtpWebResponse)ftpRequest.GetResponse();
                    StreamReader sr = new StreamReader(response.GetResponseStream());
                    string data = sr.ReadToEnd();
                    sr.Close();
                    response.Close();
                    // A listing that ends in "\r\n" leaves an empty last element, which the loop
                    // skips through Length - 1.
                    string[] results = data.Split("\r\n");

                    //convert from IDs to Show Name After it is determined this is a File (Show) and not a Directory...
                    List<int> ids = new List<int>();

                    for (int i = 0; i < results.Length - 1; i++)
                    {
                        //as for some reason the ftp put the same strings in this vales then .. lets take the fisrt half
                        string name = results[i].Split(',')[2];    //
                        int t = -1;

                        // Only names whose text before the first '.' is an integer count as shows,
                        // so "12.ns" gives 12. Anything else, such as a directory, is skipped.
                        // Duplicates are kept.
                        if (int.TryParse(name.Split('.')[0], out t))
                            ids.Add(int.Parse(name.Split('.')[0]));
                     }

                    //ids are not sorted on the ftp side so lets sort them ourselves.
                    ids.Sort();

                    //start A Thread to open the shows and read the
                    Thread t1 = new Thread(() =>
                    {
                        // Exceptions are caught inside the thread because an unhandled one on a
                        // background thread would end the process.
                        try { readShowNames(ids); }
                        catch (Exception ex) //a failed or bad reply: tell the user and stop loading
                        {
                            this.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                AribiterFileLoadingdisplay.Visibility = Visibility.Collapsed;
                                InfoMessage.Show("Show names:" + ex.Message, "Error", false);
                            }));
                        }
                    });
                    // Assigned before Start so the reader's identity check already matches when
                    // its first add is posted.
                    showNameReader = t1;
                    t1.Start();
            }
            catch (WebException webEx)
            {
                InfoMessage.Show("FTP:" + webEx.Message, "Error", false);
                AribiterFileLoadingdisplay.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Runs on the background thread and fetches one show at a time in ascending id order. Any
        /// exception stops the remaining ids and goes to the caller's catch; shows already posted
        /// stay in the list.
        /// </summary>
        public void readShowNames(List<int> ids)
        {
            // Captured so the posted adds can tell, on the UI thread, whether a newer refresh has
            // replaced this reader.
            Thread reader = Thread.CurrentThread;
            foreach (int id in ids)
            {

                //CreateHttp Requerst
                HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create("http://" + GlobalSettings.ConnectedDevice.ipAddress.ToString() + "/queryShowName.cgi?a=" + id.ToString() +  "&t=" + GlobalSettings.LastAuthToken  );
                httpRequest.Method = "GET";
                httpRequest.KeepAlive = true;
                // A 200 ms timeout per request; a timeout throws and ends the whole read.
                httpRequest.Timeout = 200;
                
                //Read the Response
                HttpWebResponse? response = (HttpWebResponse?)httpRequest.GetResponse();
                StreamReader sr = new StreamReader(response.GetResponseStream());
                string data = sr.ReadToEnd();
                sr.Close();
                response.Close();



                //read the xml Data
                //parse the XML File.
                XmlDocument xmlDoc = new XmlDocument();
                // A reply that is not XML throws here.
                xmlDoc.LoadXml(data);
                XmlNodeList nodes = xmlDoc.GetElementsByTagName("DATA");

                // The reply needs at least one DATA element; only the first one's text is used.
                if (nodes.Count == 0)
                    throw new Exception("FTP READ SHOW NAME ERROR");


                //fill in show File Info
                ShowFileInfo show = new ShowFileInfo();
                // Shown as "id-name", for example 7 and "Intro" give "7-Intro". btn_remove_Click
                // recovers the id from the text before the first '-'.
                show.Name = id.ToString() + "-" + nodes[0].InnerText;
                show.ID = id.ToString();

                this.Dispatcher.BeginInvoke(new Action(() => 
                                {
                                    // Compared on the UI thread, where showNameReader is also
                                    // written, so the check and the add cannot interleave with a
                                    // refresh.
                                    if (reader == showNameReader)
                                        VM.ArbiterFileList.Add(show);
                                } ));
            }

            // Reached only when every id was read; on failure the caller's catch hides the
            // indicator instead.
            this.Dispatcher.BeginInvoke(new Action(() =>
            {
                AribiterFileLoadingdisplay.Visibility = Visibility.Collapsed;
            }));
        }
           

        private void btn_refresh_Click(object sender, RoutedEventArgs e)
        {
            refreshDeviceShowList();
            lb_ShowsUploadLib.Items.Refresh();
        }

        private void btn_remove_Click(object sender, RoutedEventArgs e)
        {
            if (lb_showUploadArbiter.SelectedIndex < 0)
            {
                InfoMessage.Show("No Show Selected", "Error", false);
                return;
            }
            else if (InfoMessage.Show("Are You Sure You Want To Delete: " + lb_showUploadArbiter.Items[lb_showUploadArbiter.SelectedIndex].ToString() + " ?", "Warning", true) != true)
                return;


            //Delete File
            string filename = lb_showUploadArbiter.Items[lb_showUploadArbiter.SelectedIndex].ToString().Split('-')[0] + ".ns";
            NetFTP ftp = new NetFTP(GlobalSettings.ConnectedDevice.ipAddress);
            ftp.setCurrentDir("shows/");
            ftp.setCreds(GlobalSettings.ProjectDeviceLogin, GlobalSettings.ProjectDevicePassword);
            string ftpError = ftp.Delete(filename);
            // NetFTP returns null on success and an error message otherwise.
            if (ftpError != null)
            {
                InfoMessage.Show("FTP:" + ftpError, "Error", false);
                return;
            }

            refreshDeviceShowList();
        }

        private void btn_transfer_Click(object sender, RoutedEventArgs e)
        {
            if (lb_ShowsUploadLib.SelectedIndex < 0)
            {
                InfoMessage.Show("No Show Selected", "Error", false);
                return;
            }

            //check if we are overwriting a show - warn user
            foreach (ShowFileInfo showFileInfo in VM.ArbiterFileList)
            {
                // IDs in the list were parsed from integers, so int.Parse succeeds. Each matching
                // entry gets its own prompt, and declining any of them cancels the upload.
                if (VM.List_Sel_Show_upload.showID == int.Parse(showFileInfo.ID))
                {
                    if (InfoMessage.Show("Show ID: " + showFileInfo.ID + " Already Exists\n\nHint: Try Changing the Show ID \n\nDo you wish to Overwrite?", "Warning", true) != true)
                        return;
                }
            }


            Show show = VM.List_Sel_Show_upload;

            string filename;
            // Exported before the upload, which expects "<showID>.ns" under
            // ProjectPath/showExport/.
            show.exportShowToArbiterShow(GlobalSettings.ProjectPath);
            filename = show.showID.ToString() + ".ns";

            NetFTP ftp = new NetFTP(GlobalSettings.ConnectedDevice.ipAddress);
            ftp.setCurrentDir("shows/");
            ftp.setCreds(GlobalSettings.ProjectDeviceLogin, GlobalSettings.ProjectDevicePassword);
            string ftpError = ftp.upload(GlobalSettings.ProjectPath + "/showExport/", filename);
            if (ftpError != null)
            {
                InfoMessage.Show("FTP:" + ftpError, "Error", false);
                return;
            }
            refreshDeviceShowList();
        }

        /// <summary>
        /// The wait cursor covers the synchronous refresh and status call below.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            //force the UI to a wait cursor.
            Mouse.OverrideCursor = Cursors.Wait;
            refreshDeviceShowList();

            //Refresh the list of shows.
            lb_ShowsUploadLib.Items.Refresh();


            //Check to make sure there are no shows running - inform user to idle dev before uploading new shows.
     

                NetHTTPCGI cgi = new NetHTTPCGI(GlobalSettings.ConnectedDevice.ipAddress);
            
                List<string> varnames = new List<string>();
                List<string> vars = new List<string>();
                varnames.Add("t"); vars.Add(GlobalSettings.LastAuthToken);

                string results = cgi.MakeCGICall("Status.cgi", varnames, vars);
            
                //restore the cursor 
                Mouse.OverrideCursor = null;


                // The status reply is colon-separated; the 11th field (index 10) must be "0" for
                // no running shows. A reply with fewer fields throws here.
                if (results.Split(':')[10] != "0")
                {
                InfoMessage.Show("Shows are currently running on device\n\nPlease stop all shows before uploading new shows.", "Warning!", false);
            }

        }    //END OF FUNC PAGE_LOADED





        private void mi_ExtFileUpload_Click(object sender, RoutedEventArgs e)
        {
          

            CustomShowUpload win = new CustomShowUpload();
            win.ShowDialog();
        }



    }
}
