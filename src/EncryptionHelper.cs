/*
 * Reads and writes the archive metadata files. It keeps a per-filename cache of ArchiveFileInfo
 * objects behind a lazily created shared instance. Static helpers encrypt either the whole root
 * content or only the secure section with TripleDES through EncryptedXml, and matching helpers
 * decrypt them. An XPath reader pulls single values from the plain public part. Load failures
 * other than CryptographicException open a ConnectionError dialog and end the process with exit
 * code -1.
 */
using System;
using System.Text;
using System.Xml.XPath;
using System.Xml;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.IO;
using System.Collections.Generic;
using System.Globalization;

namespace iMiniArchiver
{
    internal class EncryptionHelper
    {
        /// <summary>
        /// Keyed by the exact filename string; entries are never removed, so each file is decrypted
        /// at most once per instance.
        /// </summary>
        Dictionary<string, ArchiveFileInfo> archiveFileInfos = new Dictionary<string, ArchiveFileInfo>();

        /// <summary>
        /// Loads with the default password on first use. A file already cached is returned as is,
        /// whichever overload cached it. CryptographicException is rethrown; every other error ends
        /// the process.
        /// </summary>
        internal ArchiveFileInfo XMLGetValue(string filename)
        {
            try
            {
                if (archiveFileInfos.ContainsKey(filename))
                {
                    return archiveFileInfos[filename];
                }
                else
                {
                    ArchiveFileInfo afi =  new ArchiveFileInfo(filename);
                    archiveFileInfos.Add(filename, afi);
                    return afi;
                }
            }
            catch (Exception ex)
            {
                if (ex is CryptographicException)
                    throw ex;
                ConnectionError cerror = new ConnectionError("Load error", ex.Message, ex);
                cerror.ShowDialog();
                System.Environment.Exit(-1);
            }
            return null;
        }

        /// <summary>
        /// Never loads a file: it returns the password of a cached entry and null for any file not
        /// yet loaded.
        /// </summary>
        internal string XMLPassword(string filename)
        {
            try
            {
                if (archiveFileInfos.ContainsKey(filename))
                {
                    return archiveFileInfos[filename].Password;
                }
                return null;
            }
            catch (Exception ex)
            {
                if (ex is CryptographicException)
                    throw ex;
                ConnectionError cerror = new ConnectionError("Load error", ex.Message, ex);
                cerror.ShowDialog();
                System.Environment.Exit(-1);
            }
            return null;
        }

        /// <summary>
        /// Returns the cached entry if present, so a different password on a later call has no
        /// effect for that filename.
        /// </summary>
        internal ArchiveFileInfo XMLGetValue(string filename, string password)
        {
            try
            {
                if (archiveFileInfos.ContainsKey(filename))
                {
                    return archiveFileInfos[filename];
                }
                else
                {
                    ArchiveFileInfo afi = new ArchiveFileInfo(filename, password);
                    archiveFileInfos.Add(filename, afi);
                    return afi;
                }
            }
            catch (CryptographicException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                ConnectionError cerror = new ConnectionError("Load error", ex.Message, ex);
                cerror.ShowDialog();
                System.Environment.Exit(-1);
            }
            return null;
        }

        /// <summary>
        /// Reads the file without decrypting, so only nodes outside the encrypted secure section
        /// give readable text; for example, /valdeVanLink/public/FileHash returns the stored hash.
        /// A query with no match returns "", and any error ends the process.
        /// </summary>
        internal static string XMLGetPublicValue(string filename, string queryString)
        {
            string value = null;
            try
            { 
                XmlReaderSettings settings = new XmlReaderSettings();
                // With no resolver and DTDs ignored, reading the file fetches no external entities
                // or DTDs.
                settings.XmlResolver = null;
                settings.DtdProcessing = DtdProcessing.Ignore;
                XPathDocument doc;
                using (XmlReader reader = XmlReader.Create(filename, settings))
                {
                    doc = new XPathDocument(reader);
                }
                XPathNavigator nav = doc.CreateNavigator();
                XPathNodeIterator iter = nav.Select(queryString);
                if (iter.MoveNext())
                    value = iter.Current.Value;
                else
                    value = "";
            }
            catch (Exception ex)
            {
                ConnectionError cerror = new ConnectionError("Load error", ex.Message, ex);
                cerror.ShowDialog();
                System.Environment.Exit(-1);
            }
            return value;
        }

        /// <summary>
        /// With content set to true, the root tag is kept and only its children are replaced by one
        /// EncryptedData element, which DecryptXmlFile then finds as a direct child of the root. A
        /// fresh IV is generated on each call.
        /// </summary>
        internal static void EncryptXmlFile(XmlDocument doc, byte[] key, string targetFile)
        {
            TripleDESCryptoServiceProvider symScr = new TripleDESCryptoServiceProvider();
            symScr.Key = key;
            symScr.GenerateIV();

            EncryptedXml eXml = new EncryptedXml(doc);

            // encrypt the data, generate encrypted data
            byte[] encXml = eXml.EncryptData(doc.DocumentElement, symScr, true);

            EncryptedData encDataXml = new EncryptedData();
            encDataXml.Type = EncryptedXml.XmlEncElementUrl;
            encDataXml.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncTripleDESUrl);
            encDataXml.CipherData = new CipherData();
            encDataXml.CipherData.CipherValue = encXml;

            // replace the unencrypted XmlElement with an encrypted element
            EncryptedXml.ReplaceElement(doc.DocumentElement, encDataXml, true);

            SaveIndented(doc, targetFile);
        }

        /// <summary>
        /// Same as EncryptXmlFile but limited to the secure element. The result is
        /// secure/EncryptedData next to a plain public section, which is the layout
        /// DecryptXmlFileSecureOnly and XMLGetPublicValue expect.
        /// </summary>
        internal static void EncryptXmlFileSecureOnly(XmlDocument doc, byte[] key, string targetFile)
        {
            TripleDESCryptoServiceProvider symScr = new TripleDESCryptoServiceProvider();
            symScr.Key = key;
            symScr.GenerateIV();

            EncryptedXml eXml = new EncryptedXml(doc);

            // encrypt the data, generate encrypted data
            byte[] encXml = eXml.EncryptData(doc.DocumentElement["secure"], symScr, true);

            EncryptedData encDataXml = new EncryptedData();
            encDataXml.Type = EncryptedXml.XmlEncElementUrl;
            encDataXml.EncryptionMethod = new EncryptionMethod(EncryptedXml.XmlEncTripleDESUrl);
            encDataXml.CipherData = new CipherData();
            encDataXml.CipherData.CipherValue = encXml;

            // replace the unencrypted XmlElement with an encrypted element
            EncryptedXml.ReplaceElement(doc.DocumentElement["secure"], encDataXml, true);

            SaveIndented(doc, targetFile);
        }

        /// <summary>
        /// Writes the document to the file as UTF-8, indented with one tab a level.
        /// </summary>
        private static void SaveIndented(XmlDocument doc, string targetFile)
        {
            // FileMode.Create overwrites an existing target file entirely.
            using (FileStream file = new FileStream(targetFile, FileMode.Create))
            using (XmlTextWriter writer = new XmlTextWriter(file, Encoding.UTF8))
            {
                writer.Formatting = Formatting.Indented;
                writer.Indentation = 1;
                writer.IndentChar = '\t';
                doc.Save(writer);
            }
        }

        /// <summary>
        /// Any failure is rethrown as a plain Exception naming the file, with the original
        /// exception kept as InnerException.
        /// </summary>
        internal static void DecryptXmlFile(FileInfo encryptedFile, ref XmlDocument doc, byte[] key)
        {
            try
            {
                TripleDESCryptoServiceProvider symScr;

                symScr = new TripleDESCryptoServiceProvider();
                symScr.Key = key;
                symScr.IV = Convert.FromBase64String("mAQjdJRfJUs=");
                doc.XmlResolver = null;
                doc.Load(encryptedFile.FullName);
                XmlElement encryptElement = doc.DocumentElement["EncryptedData"];
                EncryptedData edElement = new EncryptedData();
                edElement.LoadXml(encryptElement);
                EncryptedXml eXml = new EncryptedXml();
                byte[] bytesDecrypted = eXml.DecryptData(edElement, symScr);
                // Replaces the EncryptedData element with the decrypted nodes, so the caller's
                // document ends up holding the plain content.
                eXml.ReplaceData(encryptElement, bytesDecrypted);
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format(CultureInfo.InvariantCulture, "Error while decrypting '{0}' !", encryptedFile.FullName), ex);
            }
        }

        /// <summary>
        /// Has no try block, so errors keep their original type; XMLGetValue depends on this to
        /// tell a CryptographicException apart from other failures.
        /// </summary>
        internal static void DecryptXmlFileSecureOnly(FileInfo encryptedFile, ref XmlDocument doc, byte[] key)
        {
                TripleDESCryptoServiceProvider symScr;

                symScr = new TripleDESCryptoServiceProvider();
                symScr.Key = key;
                symScr.IV = Convert.FromBase64String("mAQjdJRfJUs=");
                doc.XmlResolver = null;
                doc.Load(encryptedFile.FullName);
                XmlElement encryptElement = doc.DocumentElement["secure"]["EncryptedData"];
                EncryptedData edElement = new EncryptedData();
                edElement.LoadXml(encryptElement);
                EncryptedXml eXml = new EncryptedXml();
                byte[] bytesDecrypted = eXml.DecryptData(edElement, symScr);
                eXml.ReplaceData(encryptElement, bytesDecrypted);
        }

        public EncryptionHelper() { }

        private static EncryptionHelper _instance = null;

        /// <summary>
        /// Created on first access and reused afterwards, so all callers share one cache.
        /// </summary>
        public static EncryptionHelper Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new EncryptionHelper();
                return _instance;
            }
        }

    }
}
