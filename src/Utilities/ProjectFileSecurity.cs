using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace Zenmedex.Utilities
{
    // Keeps the device login in a project file's <Protected> element unreadable: its content is stored AES-encrypted
    // with the program's own key, as Base64 text (IV first). Everything else in the file stays plain XML.
    public static class ProjectFileSecurity
    {
        private const string ProgramKey = "Zenmedex-Project-File-Key-256bit"; // 32 bytes: AES-256

        // A copy of doc with <Protected>'s content encrypted; doc itself is not changed.
        public static XmlDocument Encrypt(XmlDocument doc)
        {
            XmlDocument copy = (XmlDocument)doc.Clone();
            XmlNode prot = copy.GetElementsByTagName("Protected")[0];
            using (Aes aes = Aes.Create())
            {
                aes.Key = Encoding.ASCII.GetBytes(ProgramKey);
                byte[] data = aes.EncryptCbc(Encoding.UTF8.GetBytes(prot.InnerXml), aes.IV);
                prot.InnerText = Convert.ToBase64String(aes.IV.Concat(data).ToArray());
            }
            return copy;
        }

        // A copy of doc with <Protected>'s content decrypted back to XML; anything that does not decrypt throws
        // ProjectFileErrorException (a file written by Encrypt always does).
        public static XmlDocument Decrypt(XmlDocument doc)
        {
            XmlDocument copy = (XmlDocument)doc.Clone();
            try
            {
                XmlNode prot = copy.GetElementsByTagName("Protected")[0];
                byte[] raw = Convert.FromBase64String(prot.InnerText);
                using (Aes aes = Aes.Create())
                {
                    aes.Key = Encoding.ASCII.GetBytes(ProgramKey);
                    byte[] data = aes.DecryptCbc(raw.AsSpan(16), raw.AsSpan(0, 16));
                    prot.InnerXml = Encoding.UTF8.GetString(data);
                }
            }
            catch (Exception e)
            {
                throw new ProjectFileErrorException("Project File - Protected content does not decrypt", e);
            }
            return copy;
        }
    }
}
