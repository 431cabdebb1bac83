using System.IO;
using System.Net;

#pragma warning disable SYSLIB0014 // FtpWebRequest, as ShowUpload.refreshDeviceShowList uses

namespace Zenmedex.Utilities
{
    /// <summary>
    ///     FTP to the Arbiter's SD card; errors come back as the WebException of FtpWebRequest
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
            currentDir = dir.Trim('/') + "/";
        }

        public void setCreds(string user, string password)
        {
            creds = new NetworkCredential(user, password);
        }

        //stores localFolder + fileName in the current folder under the same name
        public void upload(string localFolder, string fileName)
        {
            byte[] data = File.ReadAllBytes(localFolder + fileName);
            FtpWebRequest request = makeRequest(fileName, WebRequestMethods.Ftp.UploadFile);
            using (Stream stream = request.GetRequestStream())
                stream.Write(data, 0, data.Length);
            request.GetResponse().Close();
        }

        public void Delete(string fileName)
        {
            makeRequest(fileName, WebRequestMethods.Ftp.DeleteFile).GetResponse().Close();
        }

        private FtpWebRequest makeRequest(string fileName, string method)
        {
            FtpWebRequest request = (FtpWebRequest)WebRequest.Create("ftp://" + ip + "/" + currentDir + fileName);
            request.Method = method;
            request.UseBinary = true;
            request.Timeout = 10000;
            request.Credentials = creds;
            return request;
        }
    }
}
