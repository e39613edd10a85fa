/*
 * Holds the metadata of one archived file and converts it to and from an XML document with a
 * secure and a public section. One constructor fills the fields from a FileInfo, a CSC id and a
 * WormRaid destination. The other two read them back from a file through LoadXMLMetaInfo. That
 * method derives a TripleDES key from a password, has EncryptionHelper.DecryptXmlFileSecureOnly
 * decrypt only the secure section, and then parses each element. GetXMLMetaInfo builds the plain
 * document from the fields and does not encrypt it itself. Times are written and parsed as
 * invariant-culture digit strings, so the write formats and the ParseExact formats must stay in
 * step.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.XPath;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Globalization;
using System.Windows.Forms;


namespace iMiniArchiver
{
    internal class ArchiveFileInfo
    {
        private string _filename;
        private string _directory;
        private long _filesize;
        private string _fileHash;
        private DateTime _creationTime;
        private DateTime _lastWriteTime;
        private DateTime _lastAccessTime;
        private string _owner;
        private string _comment;
        /// <summary>
        /// Raw CSC id; the CscId setter also derives _cscCreationTime and _cscRetentionTime from
        /// it, while a load sets all three independently.
        /// </summary>
        private string cscid;
        private string _host;
        private string _remoteUser;
        private string _remotePassword;
        /// <summary>
        /// Password this object was loaded with; it stays null for objects built from a FileInfo.
        /// </summary>
        private string _password;
        private DateTime _cscCreationTime;
        private DateTime _cscRetentionTime;
        /// <summary>
        /// Five-character default that is kept when a loaded file has no FileVersion element.
        /// </summary>
        private string _fileVersion = "00001";

        /// <summary>
        /// Loads with the configured default password, which LoadXMLMetaInfo(string) also stores as
        /// Password.
        /// </summary>
        public ArchiveFileInfo(string filename)
        {
            LoadXMLMetaInfo(filename);
        }

        public ArchiveFileInfo(string filename, string password)
        {
            LoadXMLMetaInfo(filename, password);
            // Set only after loading succeeds; a failed load throws before the object exists.
            this._password = password;
        }

        /// <summary>
        /// FileInfo times are local times. The id goes through the CscId property so its creation
        /// and retention times are parsed here.
        /// </summary>
        public ArchiveFileInfo(string cscid, string owner, string comment, FileInfo archivedFile, WormRaid wr)
        {
            _filename = archivedFile.Name;
            _directory = archivedFile.Directory.FullName;
            _filesize = archivedFile.Length;
            _fileHash = Archiver.GetHashAsHexString(archivedFile.FullName);
            _creationTime = archivedFile.CreationTime;
            _lastWriteTime = archivedFile.LastWriteTime;
            _lastAccessTime = archivedFile.LastAccessTime;
            _owner = owner;
            _comment = comment;
            this.CscId = cscid;
            _host = wr.Destination.Address.Value.AbsoluteUri;
        }

        /// <summary>
        /// Builds the unencrypted document. FileName, FilePath, Owner, CSCID, Host and the
        /// credentials go under secure; everything else goes under public and stays readable after
        /// secure-only encryption.
        /// </summary>
        public XmlDocument GetXMLMetaInfo()
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<valdeVanLink><secure></secure><public></public></valdeVanLink>");

            XmlElement scrt = doc.DocumentElement["secure"];
            XmlElement pblc = doc.DocumentElement["public"];
            // Appended after the two sections already in the root, so it ends up as the root's
            // last child.
            NewXmlComment(doc, doc.DocumentElement, "For more information please see http://archive-info.example");
            NewXmlChild(doc, scrt, "FileName", _filename);
            NewXmlChild(doc, scrt, "FilePath", _directory);
            NewXmlChild(doc, pblc, "FileSize", _filesize.ToString(CultureInfo.InvariantCulture));
            NewXmlChild(doc, pblc, "FileHash", _fileHash);
            NewXmlChild(doc, pblc, "FileCreationTime", _creationTime.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            NewXmlChild(doc, pblc, "FileLastModifiedTime", _lastWriteTime.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            NewXmlChild(doc, pblc, "FileLastAccessTime", _lastAccessTime.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            // ToFileTimeUtc converts the local value to UTC. For example, in a zone one hour ahead
            // of UTC, a FileCreationTime of ...120000 gives a FileCreationTimeUtc of ...110000.
            // LoadXMLMetaInfo never reads these Utc elements back.
            NewXmlChild(doc, pblc, "FileCreationTimeUtc", DateTime.FromFileTimeUtc(_creationTime.ToFileTimeUtc()).ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            NewXmlChild(doc, pblc, "FileLastModifiedTimeUtc", DateTime.FromFileTimeUtc(_lastWriteTime.ToFileTimeUtc()).ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            NewXmlChild(doc, pblc, "FileLastAccessTimeUtc", DateTime.FromFileTimeUtc(_lastAccessTime.ToFileTimeUtc()).ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            NewXmlChild(doc, pblc, "CSCCreationTime", _cscCreationTime.ToString("yyyyMMddHHmmss", CultureInfo.InvariantCulture));
            // Written as a date only, so any time of day in the retention time is lost and reads
            // back as midnight.
            NewXmlChild(doc, pblc, "CSCRetentionTime", _cscRetentionTime.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            // Written for information only; loading does not read it.
            NewXmlChild(doc, pblc, "MiniArchiverVersion", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
            NewXmlChild(doc, pblc, "FileVersion", _fileVersion);
            NewXmlChild(doc, scrt, "Owner", _owner);
            NewXmlChild(doc, pblc, "Comment", _comment);
            // Omitted when the id is null or empty, which is why loading treats CSCID as optional.
            if(cscid != null && cscid.Length > 0) NewXmlChild(doc, scrt, "CSCID", cscid);
            NewXmlChild(doc, scrt, "Host", _host);
            // Credentials come from the current configuration, not from the
            // RemoteUser/RemotePassword that an earlier load may have filled.
            NewXmlChild(doc, scrt, "UntUser", ConfigurationHolder.Instance.UserName);
            NewXmlChild(doc, scrt, "UntPassword", ConfigurationHolder.Instance.Password);
            return doc;
        }

        public void LoadXMLMetaInfo(string filename)
        {
            // Stored before loading, so Password reflects the default even for objects created
            // with the one-argument constructor.
            this._password = ConfigurationHolder.Instance.DefaultPassword;
            LoadXMLMetaInfo(filename, ConfigurationHolder.Instance.DefaultPassword);
        }

        public void LoadXMLMetaInfo(string filename, string password)
        {
            // The same password always gives the same 192-bit TripleDES key (SHA1 derivation),
            // which is what lets a later run open a file written earlier.
            PasswordDeriveBytes pdb = new PasswordDeriveBytes(password, null);
            byte[] iv = new byte[8];

            byte[] key = pdb.CryptDeriveKey("TripleDES", "SHA1", 192, iv);
            XmlDocument infoDoc = new XmlDocument();
            // Only secure/EncryptedData is decrypted; public is already plain text. Exceptions
            // from this call, including CryptographicException on a wrong key, propagate
            // unwrapped.
            EncryptionHelper.DecryptXmlFileSecureOnly(new FileInfo(filename), ref infoDoc, key);
            

            XmlElement scrt = infoDoc.DocumentElement["secure"];
            XmlElement pblc = infoDoc.DocumentElement["public"];

            // Elements without a null check are required: a missing one yields a
            // NullReferenceException, and a bad timestamp yields a FormatException from
            // ParseExact.
            _filename = scrt["FileName"].InnerText;
            _directory = scrt["FilePath"].InnerText;
            _filesize = Int64.Parse(pblc["FileSize"].InnerText, CultureInfo.InvariantCulture);
            _fileHash = pblc["FileHash"].InnerText;
            _creationTime = DateTime.ParseExact(pblc["FileCreationTime"].InnerText, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            _lastWriteTime = DateTime.ParseExact(pblc["FileLastModifiedTime"].InnerText, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            _lastAccessTime = DateTime.ParseExact(pblc["FileLastAccessTime"].InnerText, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            _cscCreationTime = DateTime.ParseExact(pblc["CSCCreationTime"].InnerText, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            _cscRetentionTime = DateTime.ParseExact(pblc["CSCRetentionTime"].InnerText, "yyyyMMdd", CultureInfo.InvariantCulture);
            _owner = scrt["Owner"].InnerText;
            _comment = pblc["Comment"].InnerText;
            // FileVersion and CSCID are the only optional elements; when either is absent, the
            // field keeps its default or its null.
            if(pblc["FileVersion"] != null) _fileVersion = pblc["FileVersion"].InnerText;
            if(scrt["CSCID"] != null) cscid = scrt["CSCID"].InnerText;
            _host = scrt["Host"].InnerText;

            // UntUser and UntPassword are read into RemoteUser and RemotePassword, not into the
            // configuration.
            _remoteUser = scrt["UntUser"].InnerText;
            _remotePassword = scrt["UntPassword"].InnerText;

        }

        /// <summary>
        /// A null value leaves an empty element, which LoadXMLMetaInfo later reads back as ""
        /// rather than null.
        /// </summary>
        private static void NewXmlChild(XmlDocument doc, XmlElement parent, string elementName, string value)
        {
            XmlElement child = doc.CreateElement(elementName);

            parent.AppendChild(child);
            if (value != null)
                child.InnerText = value;
        }

        private static void NewXmlComment(XmlDocument doc, XmlElement parent, string value)
        {
            XmlComment comment = doc.CreateComment(value);
            parent.AppendChild(comment);
        }

        public string CscId
        {
            get { return cscid; }
            // The times are derived only when the id is exactly 152 characters long. Characters
            // 0–13 are the creation time, character 14 is skipped, and characters 15–22 are the
            // retention date. Any other length stores the id and leaves both times unchanged,
            // which is DateTime.MinValue on a new object.
            set
            {
                cscid = value;
                if (value != null && value.Length == 152)
                {
                    _cscCreationTime = DateTime.ParseExact(value.Substring(0,14), "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
                    _cscRetentionTime = DateTime.ParseExact(value.Substring(15,8), "yyyyMMdd", CultureInfo.InvariantCulture);
                }
            }
        }


        public string FileVersion
        {
            get { return _fileVersion; }
            // Values that are not exactly five characters are ignored silently; a null value
            // throws on the Length check.
            set
            {
                if (value.Length == 5)
                {
                    _fileVersion = value;
                }
            }
        }
        public string Filename
        {
            get { return _filename; }
        }

        public string Directory
        {
            get { return _directory; }
        }

        public long Filesize
        {
            get { return _filesize; }
        }

        public string FileHash
        {
            get { return _fileHash; }
        }

        public DateTime CreationTime
        {
            get { return _creationTime; }
        }

        public DateTime LastModifiedTime
        {
            get { return _lastWriteTime; }
        }

        public DateTime LastAccessTime
        {
            get { return _lastAccessTime; }
        }

        public string Owner
        {
            get { return _owner; }
        }

        public string Host
        {
            get { return _host; }
        }

        public string RemoteUser
        {
            get { return _remoteUser; }
        }

        public string RemotePassword
        {
            get { return _remotePassword; }
        }

        public string Comment
        {
            get { return _comment; }
        }

        public string Password
        {
            get { return _password; }
        }

        public DateTime CscCreationTime
        {
            get { return _cscCreationTime; }
        }

        public DateTime CscRetentionTime
        {
            get { return _cscRetentionTime; }
        }


    }
}
