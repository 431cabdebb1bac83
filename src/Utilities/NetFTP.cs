/*
 * Uploads and deletes files on the device over FTP using FtpWebRequest. Callers set the folder
 * with setCurrentDir and the login with setCreds before upload or Delete, because each request
 * takes its URL folder and credentials from those fields when it is made. A failure raised as
 * WebException comes back as its message instead of being thrown.
 */
using System.IO;
using System.Net;

#pragma warning disable SYSLIB0014 // FtpWebRequest, as ShowUpload.refreshDeviceShowList uses

namespace Zenmedex.Utilities
{
    /// <summary>
    ///     FTP to the Arbiter's SD card; upload and Delete give null when done, else the message of FtpWebRequest's WebException
    /// </summary>
    public class NetFTP
    {
        private IPAddress ip;
        private string currentDir = "";
        private NetworkCredential creds;

        public NetFTP(IPAddress ip)
        {
            this.ip = ip;
        }

        //"shows/" or "/FIRMWARE/": a folder from the device's root
        public void setCurrentDir(string dir)
        {
            // Slashes are trimmed from both ends and one is added at the end, e.g. "/FIRMWARE/"
            // becomes "FIRMWARE/" and "shows" becomes "shows/".
            currentDir = dir.Trim('/') + "/";
        }

        public void setCreds(string user, string password)
        {
            creds = new NetworkCredential(user, password);
        }

        //stores localFolder + fileName in the current folder under the same name
        public string upload(string localFolder, string fileName)
        {
            // The local file is read whole before any request is made, so a missing file throws
            // here instead of returning a message.
            byte[] data = File.ReadAllBytes(localFolder + fileName);
            FtpWebRequest request = makeRequest(fileName, WebRequestMethods.Ftp.UploadFile);
            try
            {
                using (Stream stream = request.GetRequestStream())
                    stream.Write(data, 0, data.Length);
                // Fetching the response completes the transfer, so an error reply from the server
                // surfaces as a WebException.
                request.GetResponse().Close();
            }
            catch (WebException webEx)
            {
                return webEx.Message;
            }
            return null;
        }

        public string Delete(string fileName)
        {
            try
            {
                makeRequest(fileName, WebRequestMethods.Ftp.DeleteFile).GetResponse().Close();
            }
            catch (WebException webEx)
            {
                return webEx.Message;
            }
            return null;
        }

        private FtpWebRequest makeRequest(string fileName, string method)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + ip + "/" + currentDir + fileName);
            request.Method = method;
            request.UseBinary = true;
            // The timeout is 10 s, and a request that times out also ends in a WebException.
            request.Timeout = 10000;
            request.Credentials = creds;
            return request;
        }
    }
}
