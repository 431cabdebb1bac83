/*
 * Checks the project-file protection. Encrypting a project document hides the login in its
 * Protected section while the project name and version stay readable, and it leaves the input
 * document unchanged. Decrypting the saved result gives the login back. A Protected section whose
 * text is not valid Base64, or is cut short, must make Decrypt throw ProjectFileErrorException.
 */
using System.Xml;
using Xunit;
using Zenmedex.Utilities;

namespace Zenmedex.Tests
{
    public class ProjectFileSecurityTests
    {
        // Shaped like the file that ProjectFile.CreateBaseProjectFile writes, with a device login filled in.
        private static XmlDocument ProjectDoc()
        {
            // A fresh document is built on each call, so changes made by one test never reach
            // another.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\" ?>\n<ZenmedexProject>\n<Project>\n"
                + "<ProjectName>Stage Left</ProjectName><ProjectVersion>1.0</ProjectVersion><ProjectBrief></ProjectBrief></Project>\n"
                + "<Protected><user>arbiterAdmin</user>\n<pass>s3cretPass</pass></Protected>"
                + "<Fittings>\n</Fittings>\n<shows>\n</shows>\n<FittingMap>\n</FittingMap>\n"
                + "<FittingMapImage>\n<ImageNode><FileLoc></FileLoc>\n<Width>0</Width>\n<Height>0</Height>\n"
                + "<X_loc>0</X_loc>\n<Y_Loc>0</Y_Loc>\n</ImageNode></FittingMapImage>\n</ZenmedexProject>\n");
            return doc;
        }

        [Fact]
        public void Encrypt_HidesTheLoginOnly_AndDecryptGivesItBack()
        {
            XmlDocument doc = ProjectDoc();
            XmlDocument saved = new XmlDocument();
            // Encrypt returns a separate document. Reloading it from its markup text checks that
            // the encrypted form survives being written out and parsed again.
            saved.LoadXml(ProjectFileSecurity.Encrypt(doc).OuterXml);   // as read back from the saved file

            // Neither login value may appear anywhere in the saved markup, in attributes or in
            // text.
            Assert.DoesNotContain("arbiterAdmin", saved.OuterXml);
            Assert.DoesNotContain("s3cretPass", saved.OuterXml);
            Assert.Equal("Stage Left", saved.GetElementsByTagName("ProjectName")[0].InnerText);
            Assert.Equal("1.0", saved.GetElementsByTagName("ProjectVersion")[0].InnerText);
            // The document passed to Encrypt must still hold the plain login afterwards.
            Assert.Equal("arbiterAdmin", doc.SelectSingleNode("//ZenmedexProject/Protected/user").InnerText); // untouched

            // Decrypt works on the reloaded document, as it would on a project opened from disk.
            XmlDocument opened = ProjectFileSecurity.Decrypt(saved);
            Assert.Equal("arbiterAdmin", opened.SelectSingleNode("//ZenmedexProject/Protected/user").InnerText);
            Assert.Equal("s3cretPass", opened.SelectSingleNode("//ZenmedexProject/Protected/pass").InnerText);
        }

        [Theory]
        [InlineData("not base64!")]        // bad Base64
        [InlineData("cut")]                // ciphertext cut short: bad block/padding
        public void Decrypt_ContentThatDoesNotDecrypt_Throws(string tamper)
        {
            // Tampering is done after a real encryption, so only the Protected text is wrong and
            // the rest of the document is valid.
            XmlDocument saved = ProjectFileSecurity.Encrypt(ProjectDoc());
            XmlNode prot = saved.GetElementsByTagName("Protected")[0];
            // Removing 8 characters keeps the Base64 length a multiple of four. The text still
            // decodes, so the failure has to come from the decryption step rather than from
            // decoding.
            if (tamper == "cut")
                prot.InnerText = prot.InnerText.Substring(0, prot.InnerText.Length - 8);
            else
                prot.InnerText = tamper;

            // Both kinds of failure must reach the caller as ProjectFileErrorException, not as a
            // lower-level exception.
            Assert.Throws<ProjectFileErrorException>(() => ProjectFileSecurity.Decrypt(saved));
        }
    }
}
