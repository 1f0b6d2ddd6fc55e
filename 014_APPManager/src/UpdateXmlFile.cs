using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;
using I4Framework;
using I4Framework.Serializable;
using static I4Framework.Define;

namespace APPManager
{
    /// <summary>
    /// update.xml, the launcher's record of the installed core, data, files and launcher versions
    /// (Common.ReadUpdateXml, Common.WriteUpdateXml): a property list, plain XML or encrypted
    /// with the file key through the native EncryptInterface.dll (declared here; Common hands its
    /// AesEncryptFile/AesDecryptFile on). Kept apart from Common, whose fields hold windows, so
    /// that it loads without WPF.
    /// </summary>
    public static class UpdateXmlFile
    {
        /// <summary>The list in folder's update.xml (empty when there is none); a file that is not plain XML is decrypted first.</summary>
        public static Property<string, string> Read(string folder, string cryptoKey)
        {
            Property<string, string> property = new Property<string, string>();
            string path = folder + "update.xml";
            string decryptPath = folder + "update_decrypt.xml";
            try
            {
                if (File.Exists(path))
                {
                    string file = path;
                    if (!IsPlain(path))
                    {
                        AesDecryptFile(path, decryptPath, cryptoKey);
                        file = decryptPath;
                    }
                    using (XmlTextReader reader = new XmlTextReader(file))
                    {
                        property.ReadXml(reader);
                    }
                    if (File.Exists(decryptPath))
                    {
                        File.Delete(decryptPath);
                    }
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
            return property;
        }

        /// <summary>Writes the list as folder's update.xml, encrypted when the file there was.</summary>
        public static void Write(string folder, Dictionary<string, string> values, string cryptoKey)
        {
            string path = folder + "update.xml";
            string decryptPath = folder + "update_decrypt.xml";
            try
            {
                bool encrypted = File.Exists(path) && !IsPlain(path);
                Property<string, string> property = new Property<string, string>();
                foreach (KeyValuePair<string, string> pair in values)
                {
                    property[pair.Key] = pair.Value;
                }
                string file = encrypted ? decryptPath : path;
                using (XmlTextWriter writer = new XmlTextWriter(file, Encoding.UTF8))
                {
                    writer.Formatting = Formatting.Indented;
                    property.WriteXml(writer);
                }
                if (encrypted)
                {
                    AesEncryptFile(decryptPath, path, cryptoKey);
                    File.Delete(decryptPath);
                }
            }
            catch (Exception ex)
            {
                Func.SystemLogger(LogStatus.ERROR, null, ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }

        /// <summary>File encryption through the program's native EncryptInterface.dll (as the updater does).</summary>
        [DllImport("EncryptInterface.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void AesEncryptFile(string sourceFile, string encryptFile, string CryptoKey);

        [DllImport("EncryptInterface.dll", CallingConvention = CallingConvention.Cdecl)]
        public static extern void AesDecryptFile(string encryptFile, string decryptFile, string CryptoKey);

        private static bool IsPlain(string path)
        {
            return File.ReadLines(path).First().Trim().ToLower().Contains("<root>");
        }
    }
}
