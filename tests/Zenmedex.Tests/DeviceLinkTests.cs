using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using ArbiterDevice;
using Xunit;
using Zenmedex.objects_classes;
using Zenmedex.Utilities;

namespace Zenmedex.Tests
{
    // The one stand-in device (ports 21 and 80 on 127.0.0.1): every test that needs it joins this collection.
    public class DeviceFixture : IDisposable
    {
        public const string User = "arbiter";
        public const string Password = "zenmedex";
        public const string Version = "2.4.1";
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "arbiter-sd-" + Guid.NewGuid().ToString("N"));
        public readonly Device Device;

        public DeviceFixture()
        {
            Device = new Device(Folder, User, Password, IPAddress.Loopback, Version);
            Device.Start();
        }

        public void Dispose()
        {
            Device.Dispose();
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("ArbiterDevice")]
    public class ArbiterDeviceCollection : ICollectionFixture<DeviceFixture> { }

    [Collection("ArbiterDevice")]
    public class DeviceLinkTests : IDisposable
    {
        private readonly DeviceFixture device;
        private readonly string projectPath;   // GlobalSettings.ProjectPath

        public DeviceLinkTests(DeviceFixture device)
        {
            this.device = device;
            string work = Path.Combine(Path.GetTempPath(), "zenmedex-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            projectPath = Path.Combine(work, "project");
        }

        public void Dispose()
        {
            Directory.Delete(Path.GetDirectoryName(projectPath), true);
        }

        // Two fittings (channels 1-3 and 4-5) enabled as ShowsCreation does, the second then switched off; two steps.
        private static Show NewShow(int id, string name)
        {
            List<FittingDetails> fittings = new List<FittingDetails>
            {
                new FittingDetails(1) { DMXStart = 1, DMXFootprint = 3 },
                new FittingDetails(2) { DMXStart = 4, DMXFootprint = 2 },
            };
            Show show = new Show { showID = id, showName = name, showType = (int)Show.showTypes.TRANSPARENT };
            foreach (FittingDetails fitting in fittings)
            {
                show.DmxFootprint += fitting.DMXFootprint;
                show.EnableDisableFitting(fitting.UID, true, fittings);
            }
            show.EnableDisableFitting(2, false, fittings);
            for (int s = 0; s < 2; s++)
            {
                ShowStep step = new ShowStep(show.DmxFootprint, s);
                step.setFade(2 + s);
                step.setWait(10 + s);   // more than 255 ticks: both bytes count
                for (int ch = 0; ch < 5; ch++)
                    step.RawChVals[ch] = (byte)(10 * (s + 1) + ch + 1);
                show.showSteps.Add(step);
            }
            return show;
        }

        private static NetFTP Ftp(string dir, string password = DeviceFixture.Password)
        {
            NetFTP ftp = new NetFTP(IPAddress.Loopback);
            ftp.setCurrentDir(dir);
            ftp.setCreds(DeviceFixture.User, password);
            return ftp;
        }

        // ShowUpload.btn_transfer_Click; on Linux the export's "\\" is a plain character, so the file is where that string points.
        private string Upload(Show show)
        {
            show.exportShowToArbiterShow(projectPath);
            Ftp("shows/").upload(projectPath + "\\showExport\\", show.showID + ".ns");
            return Path.Combine(device.Folder, "shows", show.showID + ".ns");
        }

        private static string Data(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            return doc.GetElementsByTagName("DATA")[0].InnerText;
        }

        [Fact]
        public void UploadShow_DeviceHoldsHeaderAndStepData()
        {
            Show show = NewShow(7, "Radiant Beams");
            byte[] file = File.ReadAllBytes(Upload(show));

            string[] header = Encoding.ASCII.GetString(file).Split('\n')[2].Split('$');
            Assert.Equal(new[] { "Radiant Beams", "7" }, header.Skip(1).Take(2));
            Assert.Equal("5", header[5]);   // footprint
            int dataIdx = int.Parse(header[9]);
            Assert.Equal(2 * (5 + 4), file.Length - dataIdx);
            for (int s = 0; s < 2; s++)
            {
                ShowStep step = show.showSteps[s];
                Assert.True(step.getWait() > 255);
                byte[] expected = { (byte)(step.getFade() >> 8), (byte)step.getFade(), (byte)(step.getWait() >> 8), (byte)step.getWait(),
                                    step.RawChVals[0], step.RawChVals[1], step.RawChVals[2], 0, 0 };   // fitting 2 off: 0
                Assert.Equal(expected, file.Skip(dataIdx + s * 9).Take(9));
            }
        }

        // ShowUpload.Page_Loaded / refreshDeviceShowList / readShowNames
        [Fact]
        public void ListShows_ListGivesIdAndQueryShowNameGivesName()
        {
            Upload(NewShow(12, "Dancing Aura"));
            NetHTTPCGI cgi = new NetHTTPCGI("127.0.0.1");
            cgi.MakeCGICall("Showlist.cgi", new List<string> { "FORCE", "t" }, new List<string> { "TRUE", "0" });

            FtpWebRequest ftpRequest = (FtpWebRequest)WebRequest.Create("ftp://127.0.0.1/Shows/");
            ftpRequest.Method = WebRequestMethods.Ftp.ListDirectoryDetails;
            ftpRequest.Credentials = new NetworkCredential(DeviceFixture.User, DeviceFixture.Password);
            string data;
            using (FtpWebResponse response = (FtpWebResponse)ftpRequest.GetResponse())
            using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                data = sr.ReadToEnd();
            string[] results = data.Split("\r\n");
            Assert.Contains("12", results.Take(results.Length - 1).Select(line => line.Split(',')[2].Split('.')[0]));

            Assert.Equal("Dancing Aura", Data(cgi.MakeCGICall("queryShowName.cgi", new List<string> { "a", "t" }, new List<string> { "12", "" })));
            Assert.Equal("0", cgi.MakeCGICall("Status.cgi", new List<string> { "t" }, new List<string> { "" }).Split(':')[10]);
        }

        // ShowUpload.btn_remove_Click
        [Fact]
        public void DeleteShow_RemovesItFromDevice()
        {
            string onDevice = Upload(NewShow(21, "Shining Spots"));
            Assert.True(File.Exists(onDevice));
            Ftp("shows/").Delete("21.ns");
            Assert.False(File.Exists(onDevice));
        }

        // SoftwarePage: Grid_Loaded, btn_uploadBinary_Click (the page appends "\\", Windows' separator), btn_rebootArbiter_Click
        [Fact]
        public void Firmware_VersionUploadAndReboot()
        {
            NetHTTPCGI cgi = new NetHTTPCGI(IPAddress.Loopback);
            Assert.Equal(DeviceFixture.Version, Data(cgi.MakeCGICall("getversion.cgi", null, null)));

            Directory.CreateDirectory(projectPath);
            File.WriteAllBytes(Path.Combine(projectPath, "arbiter.bin"), new byte[] { 0, 1, 2, 250 });
            File.WriteAllText(Path.Combine(projectPath, "arbiter.txt"), "v2.5.0");
            NetFTP net = Ftp("/FIRMWARE/");
            foreach (FileInfo fileInfo in new[] { new FileInfo(Path.Combine(projectPath, "arbiter.bin")), new FileInfo(Path.Combine(projectPath, "arbiter.txt")) })
            {
                net.upload(fileInfo.DirectoryName + Path.DirectorySeparatorChar, fileInfo.Name);
                Assert.Equal(File.ReadAllBytes(fileInfo.FullName), File.ReadAllBytes(Path.Combine(device.Folder, "FIRMWARE", fileInfo.Name)));
            }

            int reboots = device.Device.RebootCount;
            cgi.MakeCGICall("reboot.cgi", new List<string> { "flg", "tkn" }, new List<string> { "REBOOT", "" });
            Assert.Equal(reboots + 1, device.Device.RebootCount);
        }

        // the pages show "FTP:" + the message and go on
        [Fact]
        public void WrongPassword_GivesFtpErrorMessage()
        {
            Show show = NewShow(30, "Lustrous Glitz");
            show.exportShowToArbiterShow(projectPath);
            Assert.Contains("530", Ftp("shows/", "wrong").upload(projectPath + "\\showExport\\", "30.ns"));
            Assert.False(File.Exists(Path.Combine(device.Folder, "shows", "30.ns")));
            Assert.Contains("550", Ftp("shows/").Delete("30.ns"));   // no such show
        }

        // ShowsCreation.mi_showCpy_Click, then ShowUpload.btn_transfer_Click's export
        [Fact]
        public void CopiedShow_ExportsTheSameStepData()
        {
            Show show = NewShow(31, "Flashy Beams");
            show.exportShowToArbiterShow(projectPath);
            byte[] original = File.ReadAllBytes(projectPath + "\\showExport\\31.ns");
            new Show(show).exportShowToArbiterShow(projectPath);
            byte[] copy = File.ReadAllBytes(projectPath + "\\showExport\\31.ns");
            Assert.Equal(original.Skip(original.Length - 18), copy.Skip(copy.Length - 18));
        }

        // CustomShowUpload.btn_SelectFolder_Click
        [Fact]
        public void ImportArbiterShow_ReadsExportedHeaderBack()
        {
            Show exported = NewShow(44, "Sparkly Eclipse");
            exported.exportShowToArbiterShow(projectPath);
            string file = projectPath + "\\showExport\\44.ns";

            Show show = new Show();
            show.importArbiterShow(file);
            Assert.Equal(("Sparkly Eclipse", 44, 5, (int)Show.showTypes.TRANSPARENT), (show.showName, show.showID, show.DmxFootprint, show.showType));
            Assert.Equal(File.ReadAllBytes(file).Length - 2 * (5 + 4), show.StepDataIdx);
            File.Open(file, FileMode.Open, FileAccess.ReadWrite, FileShare.None).Dispose();   // the import let go of the file
        }
    }
}
