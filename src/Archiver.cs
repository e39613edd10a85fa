/*
 * Archives a single file to a WormRaid web service and brings it back. DoSave uploads the file
 * bytes and XML metadata as a new CSC, then writes an encrypted link file beside the original.
 * DoRead and DoDelete derive the original path from the link-file name, and use CscID to restore
 * the content or to remove the CSC and link file. Callers set the properties first, then call one
 * Do method and wait for the matching SaveEnd, ReadEnd or DeleteEnd event. Failures either show a
 * dialog or, in batch mode, write an XML result file; several paths end the process with exit code
 * -1. Static helpers build authenticated service proxies, hash data, check CSC ids and score
 * password strength.
 */
namespace iMiniArchiver
{
	using System;
	using System.Threading;
	using System.Diagnostics;
	using System.Globalization;
	using System.IO;
	using System.Collections;
  using System.Collections.Generic;
	using System.Text;
	using System.Security;
  using System.Security.AccessControl;
  using System.Security.Policy;
  using System.Security.Principal;
	using System.Security.Cryptography;
	using System.Xml;
	using System.Xml.Schema;
	using System.Xml.Xsl;
	using System.Web;
	using System.Web.Services;
	using System.Web.Services.Configuration;
	using System.Text.RegularExpressions;
	using System.Windows.Forms;
	using System.Reflection;
  using Microsoft.Web.Services3;
	using Microsoft.Web.Services3.Design;
	using Microsoft.Web.Services3.Security.Tokens;

	internal class Archiver 
	{
    #region private members

    /// <summary>
    /// Defaults to the account running the process. The Owner setter overrides it, and it is passed
    /// into every ArchiveFileInfo built by GetXMLMetaInfo.
    /// </summary>
    private string _owner = Environment.UserName;
    /// <summary>
    /// Must match the pattern in CheckCscId before DoRead or DoDelete contact the server. Otherwise
    /// they only show a message box.
    /// </summary>
    private string _cscID;
    private bool _startApplication;
    /// <summary>
    /// When true, DoSave compares the server-side SHA-512 with the metadata hash, and DoRead
    /// compares the downloaded bytes with the hash stored in the link file. A mismatch aborts with
    /// an exception.
    /// </summary>
    private bool _checkHash;
    private string _expectedLinkFile;
    private string _comment;
    private bool _deleteSource;
    private bool _compress;
    private bool _encrypt;
    private string _fileName;
    /// <summary>
    /// Used in two ways: its SHA-512 hex is the CSC secret sent to the server, and DoSave derives
    /// the link-file encryption key from it. A null password makes Encoding.GetBytes throw before
    /// any server call.
    /// </summary>
    private string _password;
    /// <summary>
    /// DoRead uses the remote host only when RemoteHost, RemoteUser and RemotePassword are all
    /// non-null. DoSave and DoDelete never read these fields.
    /// </summary>
    private string _remoteHost;
    private string _remoteUser;
    private string _remotePassword;
    /// <summary>
    /// Together with a non-empty BatchLogFile, this switches error handling from dialogs to writing
    /// an XML result file.
    /// </summary>
    private bool _autoSave;
    private string _batchLogFile;

    /// <summary>
    /// Keyed by link-file name, so the GetXMLMetaInfo calls of one save each find or create their
    /// entry. A key cannot be null.
    /// </summary>
    private Dictionary<string, ArchiveFileInfo> _archivedFiles = new Dictionary<string, ArchiveFileInfo>();

    #endregion

    #region public members

    internal string CscID
    {
      get { return _cscID; }
      set { _cscID = value; }
    }

    internal bool StartApplication
    {
      get { return _startApplication; }
      set { _startApplication = value; }
    }

    internal string Owner
    {
      set { _owner = value; }
    }

    /// <summary>
    /// Set Filename
    /// </summary>
    internal string FileName
    {
      set { _fileName = value; }
    }

    /// <summary>
    /// Encrypt source file before storing
    /// </summary>
    internal bool Encrypt
    {
      set { _encrypt = value; }
    }

    /// <summary>
    /// Compress source file before storing
    /// </summary>
    internal bool Compress
    {
      set { _compress = value; }
    }

    /// <summary>
    /// Delete source file afterwards
    /// </summary>
    internal bool DeleteSource
    {
      set { _deleteSource = value; }
    }

    /// <summary>
    /// Comment for a file
    /// </summary>
    internal string Comment
    {
      set { _comment = value; }
    }

    /// <summary>
    /// Expected output link file name (automatic renaming would proceed as usually in case this is null)
    /// </summary>
    internal string ExpectedLinkFile
    {
      set { _expectedLinkFile = value; }
    }

    internal bool CheckHash
    {
      get { return _checkHash; }
      set { _checkHash = value; }
    }

    internal string Password
    {
      get { return _password; }
      set { _password = value; }
    }

    internal string RemoteHost
    {
      set { _remoteHost = value; }
    }

    internal string RemoteUser
    {
      set { _remoteUser = value; }
    }

    internal string RemotePassword
    {
      set { _remotePassword = value; }
    }

    internal bool AutoSave
    {
      get { return _autoSave; }
      set { _autoSave = value; }
    }

    internal string BatchLogFile
    {
      get { return _batchLogFile; }
      set { _batchLogFile = value; }
    }

    #endregion

    /// <summary>
		/// Read WORM CSC from WormRaid storage
		/// </summary>
		internal void DoRead()
		{
			try
			{
				// Compute secret key (password) ...
				string strSecret = GetHashAsHexString(Encoding.Unicode.GetBytes(_password));

				// Read exactly ONE CSC ...
				int iStub = 1; // Read stub size

				// Retrieve data ...
				byte[][] csc = null;
				string[] sel = null;
				int[] fsz = null;
				WormRaid wr = null;
				bool successful = true;

				if (File.Exists(_fileName))
				{
					// Drops the last 15 characters of the link-file name to get the path the
					// original is restored to.
					string origfile = _fileName.Substring(0, _fileName.Length - 15);

					// When the character four places from the end of the derived name is a space,
					// the path comes from the Filename stored in the link file's metadata instead.
					if (origfile[origfile.Length - 4] == ' ') // bugfix for old not reachable files
						origfile = EncryptionHelper.Instance.XMLGetValue(_fileName).Filename;

					if (CheckCscId(_cscID)) // check CSC ID ...
					{
						// Alternate credentials take precedence only when all three remote fields
						// are set. Otherwise the configured primary host and its stored login are
						// used.
						if (_remoteHost != null && _remotePassword != null && _remoteUser != null)
						{
							wr = NewWormRaid(_remoteHost, _remoteUser, _remotePassword);
						}
						
						if (wr == null)
						{
							wr = NewWormRaid(true);
						}

						sel = new string[1];
						fsz = new int[1];

						// Same single selector value DoSave passes to CreateCsc.
						sel[0] = "00000000000000000000000000000000000000000000000000000000000000000000";
						// With iStub 1 and one selector, only csc[0] is used below, as the whole
						// file content.
						csc = wr.ReadCsc(_cscID, strSecret, sel, fsz, iStub);

						if (_checkHash)
						{
							successful = false;

							// check hash of ARCHIVE ...
							string strHashComputed = GetHashAsHexString(csc[0]);
							// Compares the SHA-512 hex of the downloaded bytes with FileHash from
							// the link file as exact text. Both therefore need the lowercase form
							// ByteArrayToHexString produces.
							if (strHashComputed.Equals(EncryptionHelper.Instance.XMLGetValue(_fileName).FileHash))
							{
								successful = true;
							}
							else
							{
								// Lands in the outer catch, so a corrupted document is reported
								// through the batch log or dialog and nothing is written to disk.
								throw new Exception("Error: document is corrupted -- aborted!");
							}
						}

						// restore file ...
						if (successful)
						{
							// Overwrites any file already present at the restored path.
							File.WriteAllBytes(origfile, csc[0]);

							// Change file attributes back to the Time of last acces (created, last mod)
				  				FileInfo fileInfo = new FileInfo(origfile);
							// creation time first: where there is none (Mono on Unix) setting it sets the access time
							fileInfo.CreationTime = EncryptionHelper.Instance.XMLGetValue(_fileName).CreationTime;
							fileInfo.LastAccessTime = EncryptionHelper.Instance.XMLGetValue(_fileName).LastAccessTime;
							fileInfo.LastWriteTime = EncryptionHelper.Instance.XMLGetValue(_fileName).LastModifiedTime;

							// start application ...
							if (_startApplication)
							{
								try
								{
									Process process = new Process();
									process.StartInfo.FileName = origfile;
									process.StartInfo.UseShellExecute = true;
									process.Start();
								}
								catch
								{
									// A failed launch is swallowed. Clearing the flag lets the
									// caller see through StartApplication that nothing was
									// started.
									_startApplication = false;
								}
							}
						}

						// Fired as successful even when the launch failed. When _fileName does not
						// exist, no ReadEnd event fires at all.
						OnReadEnd(new ReadEventArgs(true));
					}
					else
					{
						WinOut("'" + _fileName + "' is not a valid file !");
						OnReadEnd(new ReadEventArgs(false));
					}
				}
			}
      catch (Exception error)
			{
				// Batch mode needs AutoSave and a non-empty log path. The log replaces any
				// previous file and the process exits with -1, so ReadEnd is not raised.
				if (_autoSave && _batchLogFile != null && _batchLogFile.Length > 0)
				{
					if (File.Exists(_batchLogFile)) File.Delete(_batchLogFile);

					StreamWriter resultLog = new StreamWriter(_batchLogFile);
					resultLog.WriteLine("<iMiniArchiverResult>");
					resultLog.WriteLine(" <File>");
					// Action 2010 with ActionName ReadCsc marks a read failure. Save failures
					// write 1010 with CreateCsc.
					resultLog.WriteLine("   <Action>2010</Action>");
					resultLog.WriteLine("   <ActionName>ReadCsc</ActionName>");
					resultLog.WriteLine("   <Server>{0}</Server>", ConfigurationHolder.Instance.Host);
					resultLog.WriteLine("   <FileName>{0}</FileName>", _fileName);
					resultLog.WriteLine("   <LinkFile>N/A</LinkFile>");
					resultLog.WriteLine("   <Encrypt>N/A</Encrypt>");
					resultLog.WriteLine("   <Compress>N/A</Compress>");
					resultLog.WriteLine("   <DeleteSource>N/A</DeleteSource>");
					resultLog.WriteLine("   <ErrorMessage>{0}</ErrorMessage>", error.Message);
					resultLog.WriteLine("   <ErrorText><![CDATA[{0}]]></ErrorText>", error.StackTrace);
					resultLog.WriteLine(" </File>");
					resultLog.WriteLine("</iMiniArchiverResult>");
					resultLog.Close();
					Environment.Exit(-1);
				}
				else
				{
					// Shows the remote host, which is null when none was set, and then reports
					// failure through ReadEnd.
					ConnectionError dialog = new ConnectionError("Load error", error.Message, error, _remoteHost);
					dialog.ShowDialog();
					OnReadEnd(new ReadEventArgs(false));
				}
			}
		}

    /// <summary>
    /// Delete WORM CSC from WormRaid storage
    /// </summary>
    internal void DoDelete()
    {
      try
      {
        // Compute secret key (password) ...
        string strSecret = GetHashAsHexString(Encoding.Unicode.GetBytes(_password));

        // When the link file is missing or the id fails CheckCscId, nothing is deleted, but
        // DeleteEnd still fires below.
        if (File.Exists(_fileName))
        {
          if (CheckCscId(_cscID)) // check CSC ID ...
          {
            // Perform transfer ...
            WormRaid wr = NewWormRaid(true);
            // The server-side CSC is removed first. If this call throws, the local link file is
            // kept and the catch ends the process.
            wr.DeleteCsc(_cscID, strSecret);

            // delete file, hard link if it still exists
            File.Delete(_fileName);
          }
          else
          {
            WinOut("'" + _fileName + "' is not a valid file !");
          }
        }
      }
      catch(Exception error)
			{
        // Delete errors show a dialog and exit with -1; there is no batch-log path here. DeleteEnd
        // is raised only on paths that did not throw.
        ConnectionError dialog = new ConnectionError("Load error", error.Message, error, ConfigurationHolder.Instance.Host);
        dialog.ShowDialog();
        Environment.Exit(-1);
      }

      OnDeleteEnd(EventArgs.Empty);
		}

    /// <summary>
    /// Save new CSC to WormRaid
    /// On sucess OnSaveEnd is fired with argument describing new file name.
    /// </summary>
    internal void DoSave()
    {
      // Uses the primary host and this instance's batch settings.
      DoSave(true, _autoSave, _batchLogFile);
    }

    /// <summary>
    /// Wraps the core save. On success it raises SaveEnd with the link-file name. On any exception
    /// it writes the batch log or shows a dialog naming the primary or secondary host.
    /// </summary>
    internal void DoSave(bool normalHost, bool autoSave, string batchLogFile)
    {
      string linkFile = "";

      try
			{
				// Starts from an empty name, so when _fileName does not exist SaveEnd carries "".
				linkFile = DoSave(normalHost, linkFile);
			}
			catch(Exception error)
			{
				if (autoSave && batchLogFile != null && batchLogFile.Length > 0)
				{
					if (File.Exists(batchLogFile)) File.Delete(batchLogFile);

					StreamWriter resultLog = new StreamWriter(batchLogFile);
					resultLog.WriteLine("<iMiniArchiverResult>");
					resultLog.WriteLine(" <File>");
					resultLog.WriteLine("   <Action>1010</Action>");
					resultLog.WriteLine("   <ActionName>CreateCsc</ActionName>");
					resultLog.WriteLine("   <Server>{0}</Server>", ConfigurationHolder.Instance.Host);
					resultLog.WriteLine("   <FileName>{0}</FileName>", _fileName);
					resultLog.WriteLine("   <LinkFile>N/A</LinkFile>");
					resultLog.WriteLine("   <Encrypt>N/A</Encrypt>");
					resultLog.WriteLine("   <Compress>N/A</Compress>");
					resultLog.WriteLine("   <DeleteSource>N/A</DeleteSource>");
					resultLog.WriteLine("   <ErrorMessage>{0}</ErrorMessage>", error.Message);
					resultLog.WriteLine("   <ErrorText><![CDATA[{0}]]></ErrorText>", error.StackTrace);
					resultLog.WriteLine(" </File>");
					resultLog.WriteLine("</iMiniArchiverResult>");
					resultLog.Close();
				}
				else
				{
					ConnectionError dialog;
					if (normalHost)
					{
						dialog = new ConnectionError("Store error", error.Message, error, ConfigurationHolder.Instance.Host);
						dialog.ShowDialog();
					}
					else
					{
						dialog = new ConnectionError("Store error", error.Message, error, ConfigurationHolder.Instance.SecondaryHost);
						dialog.ShowDialog();
					}
				}

				// Reached in batch and interactive mode alike, so SaveEnd is never raised after a
				// failure.
				Environment.Exit(-1);
			}
			OnSaveEnd(new SaveEventArgs(linkFile));
    }

    /// <summary>
    /// Creates the CSC and the link file and returns the link file's path. When _fileName does not
    /// exist, it returns linkFile unchanged. Every failure surfaces as an exception for the caller.
    /// </summary>
    internal string DoSave(bool normalHost, string linkFile)
    {
      string strCscId = "";

      // Compute secret key (password) ...
      string strSecret = GetHashAsHexString(Encoding.Unicode.GetBytes(_password));

      // Property code sent to CreateCsc. It stays "SNSN" when neither encryption nor compression
      // is requested.
      string strProp = "SNSN";
      string strRetention = "";

      // Stub chunk ...
      int iStub = 1;

      // Define new CSC without predecessor ...
      byte[][] inc = null, met = null;
      string[] sel = null;

      // Build meta data XML document ...
      MemoryStream metaMemory = new MemoryStream();
      XmlTextWriter meta = new XmlTextWriter(metaMemory, Encoding.UTF8);

      bool successful = true;

      if (File.Exists(_fileName))
      {
        WormRaid wr = NewWormRaid(normalHost);

        FileInfo fileInfo = new FileInfo(_fileName);
        // First metadata build, keyed by the incoming link name (empty from the wrapper) and with
        // an empty CSC id, since neither is known before the upload. Its FileHash element feeds
        // the hash check below.
        XmlDocument metaXml = GetXMLMetaInfo(linkFile, strCscId, fileInfo, wr);
        metaXml.Save(meta);

        // Perform transfer ...
        inc = new byte[1][];
        met = new byte[1][];
        sel = new string[1];

        // Retrieve bytes of orig filename
        inc[0] = File.ReadAllBytes(_fileName);

        met[0] = metaMemory.ToArray();
        sel[0] = "00000000000000000000000000000000000000000000000000000000000000000000";

        // Maps the two flags to a code: both set gives "LASN", compress only gives "LNSN", encrypt
        // only gives "SASN".
        if (_encrypt && _compress)
          strProp = "LASN";
        if (!_encrypt && _compress)
          strProp = "LNSN";
        if (_encrypt && !_compress)
          strProp = "SASN";

        // if the retention should be set and is greater than zero ...
        if (ConfigurationHolder.Instance.RetentionDays > 0)
        {
          DateTime expires = DateTime.Now;
          expires = expires.AddDays(ConfigurationHolder.Instance.RetentionDays);
          // For example, RetentionDays 30 yields the date 30 days after today as eight digits,
          // year first. With 0 or less, the retention stays an empty string.
          strRetention = expires.ToString("yyyyMMdd", CultureInfo.InvariantCulture);
        }

        // The returned id is stored in the link-file metadata and later checked by CheckCscId.
        strCscId = wr.CreateCsc(strSecret, strRetention, strProp, inc, met, sel, iStub);

        // An expected name is used even if that file already exists. Without one, the loop builds
        // numbered names: if report.pdf.00001 plus the extension already exists, version 2 is
        // tried next, and so on.
        linkFile = _expectedLinkFile;
        // no expected name: automatic renaming to the first version that has no link file yet
        for (int version = 1; _expectedLinkFile == null && (linkFile == null || File.Exists(linkFile)); version++)
          linkFile = String.Format("{0}.{1:D5}{2}", _fileName, version, Program.FILE_EXTENSION);

        #region check stored archive hash
        // check stored archive hash
        if (_checkHash)
        {
          successful = false;
          // Asks the server for the SHA-512 of the stored content and compares it, as exact text,
          // with FileHash from the first metadata build. With CheckHash off, successful stays
          // true.
          string strHashStored = wr.ReadHashCsc(strCscId, strSecret, new string[] { "SHA512" }, sel, new int[1], 1)[0];
          if (strHashStored.Equals(metaXml.DocumentElement.GetElementsByTagName("FileHash")[0].InnerText))
          {
            successful = true;
          }
        }
        #endregion

        #region encrypt and save hard link meta file
        if (successful)
        {
          // derive key for encryption
          PasswordDeriveBytes pdb = new PasswordDeriveBytes(_password, null);
          byte[] iv = new byte[8];
          // The key is derived from the password alone, with no salt: 24 * 8 = 192 bits for
          // TripleDES, so the same password always yields the same key.
          byte[] key = pdb.CryptDeriveKey("TripleDES", "SHA1", 24 * 8, iv);

          // create link file and encrypt its node's data not the entire document
          EncryptionHelper.EncryptXmlFileSecureOnly(GetXMLMetaInfo(linkFile, strCscId, fileInfo, wr), key, linkFile);

          // change previous LastAccessTime, LastWriteTime and CreationTime back to origin
          FileInfo fileInfoLnk = new FileInfo(linkFile);
          fileInfoLnk.LastAccessTime = fileInfo.LastAccessTime;
          fileInfoLnk.LastWriteTime = fileInfo.LastWriteTime;
          fileInfoLnk.CreationTime = fileInfo.CreationTime;

          XmlDocument testdoc = new XmlDocument(); //Create a new XmlDocument
          // Decrypts the just-written link file at once. If that fails, the exception propagates
          // before the ACL copy and before the source can be deleted.
          EncryptionHelper.DecryptXmlFileSecureOnly(new FileInfo(linkFile), ref testdoc, key);

          // change ACL back to source values (NTFS rights, Windows only)
          if (Environment.OSVersion.Platform == PlatformID.Win32NT)
          {
          // Only explicit rules are handled (includeExplicit true, includeInherited false). The
          // link file's explicit rules are removed, then each explicit source rule is set on it.
          // Inherited rules are left as they are.
          FileSecurity sourceSecurity = new FileInfo(_fileName).GetAccessControl(AccessControlSections.Access);
          FileSecurity destSecurity = fileInfoLnk.GetAccessControl(AccessControlSections.Access);

          // remove old default access rules from the destination file
          AuthorizationRuleCollection destAccessRules = destSecurity.GetAccessRules(true, false, typeof(NTAccount));
          for (int i = 0; i < destAccessRules.Count; i++)
          {
            destSecurity.RemoveAccessRule((FileSystemAccessRule)destAccessRules[i]);
          }

          // copy access rules from source file to destination file
          foreach (FileSystemAccessRule sourceAccessRule in sourceSecurity.GetAccessRules(true, false, typeof(NTAccount)))
          {
            destSecurity.SetAccessRule(sourceAccessRule);
          }

          // apply new access rules to destination file
          fileInfoLnk.SetAccessControl(destSecurity);
          }

          // Runs only after the CSC, the optional hash check and the link file have all succeeded.
          if (_deleteSource) File.Delete(_fileName);
        }
        else
        {
          // Thrown when the server hash differs. The wrapping DoSave turns it into a log entry or
          // dialog and exits.
          throw new Exception(string.Format("Error while saving file '{0}', wrong hash.", _fileName));
        }
        #endregion
      }

      return linkFile;
    }

    /// <summary>
    /// Checks a document against the LinkFile.xsd schema embedded in the assembly. It writes the
    /// root element as UTF-8 into a memory stream; an invalid document throws with the validator's
    /// message.
    /// </summary>
    private void Validate(XmlDocument doc)
    {
      DocSchemaValidator val = new DocSchemaValidator();// create our generic schema validator

      XmlSchemaSet schemaSet = new XmlSchemaSet();
      schemaSet.Add("", new XmlTextReader(GetType().Assembly.GetManifestResourceStream("iMiniArchiver.LinkFile.xsd"))); // add to validate against
      
      MemoryStream memStream = new MemoryStream(); //If needed directly use document as memory stream
      
      byte[] xmlData = System.Text.Encoding.UTF8.GetBytes(doc.DocumentElement.OuterXml);//Convert to byte array
      
      memStream.Write(xmlData, 0, xmlData.Length);//Write to stream
      memStream.Flush();
      // Rewinding is needed, or the validator would start reading at the end of the stream and see
      // no data.
      memStream.Position = 0;

      string returnError = val.ValidateAgainstSchema(memStream, schemaSet);
      if (!val.Valid)
      {
         throw new Exception("Error while validate link file: '" + returnError + "'");
      }    
    }

    /// <summary>
    /// Returns metadata for a link-file name, creating and caching an ArchiveFileInfo on first use.
    /// In DoSave the first call uses the incoming name and the second the final name, so each
    /// normally gets its own entry.
    /// </summary>
    private XmlDocument GetXMLMetaInfo(string linkFile, string cscid, FileInfo fi, WormRaid wr)
    {
      if (!_archivedFiles.ContainsKey(linkFile))
      {
        ArchiveFileInfo afi = new ArchiveFileInfo(cscid, _owner, _comment, fi, wr);
        // try to get version from file name FileVersionNumber
        if (linkFile != null && linkFile.Length > 14)
          afi.FileVersion = linkFile.Substring(linkFile.Length - 14, 5);
        _archivedFiles.Add(linkFile, afi);
        return afi.GetXMLMetaInfo();
      }
      else
      {
        // For a cached name, the id is replaced only by one of the 152-character length CheckCscId
        // accepts. The version is filled from the name while it is still "00000".
        if (cscid != null && cscid.Length == 152)
          _archivedFiles[linkFile].CscId = cscid;
        if (_archivedFiles[linkFile].FileVersion.Equals("00000"))
          _archivedFiles[linkFile].FileVersion = linkFile.Substring(linkFile.Length - 14, 5);
        return _archivedFiles[linkFile].GetXMLMetaInfo();
      }
    }
    
    /// <summary>
    /// Streams the file through SHA-512 and returns 128 lowercase hex characters: 64 bytes, two
    /// digits each.
    /// </summary>
    internal static string GetHashAsHexString(string fileName)
		{
			string strHash = "";
			byte[] aHash = null;
			FileStream fs = null;

			fs = new FileStream(fileName, FileMode.Open);
			SHA512Managed sha512 = new SHA512Managed();
			aHash = sha512.ComputeHash(fs);
			sha512.Clear();
			fs.Close();

			if (aHash != null)
				strHash = ByteArrayToHexString(aHash);

			return strHash;
		}

		/// <summary>
		/// Same digest for an in-memory buffer. It is used for downloaded content and for the
		/// UTF-16 password bytes.
		/// </summary>
		internal static string GetHashAsHexString(byte[] b)
		{
			string strHash = "";
			byte[] aHash = null;
			MemoryStream fs = null;

			fs = new MemoryStream(b);
			SHA512Managed sha512 = new SHA512Managed();
			aHash = sha512.ComputeHash(fs);
			sha512.Clear();
			fs.Close();

			if (aHash != null)
				strHash = ByteArrayToHexString(aHash);

			return strHash;
		}

		/// <summary>
		/// For example, bytes 0x0A and 0xFF give "0aff". The capacity of 128 matches a SHA-512
		/// digest exactly.
		/// </summary>
		internal static string ByteArrayToHexString(Byte[] inputData)
    {
      StringBuilder Result = new StringBuilder(128);
      foreach (Byte B in inputData)
        Result.Append(String.Format(CultureInfo.InvariantCulture,"{0:x2}", B));
      return Result.ToString();
    }

		/// <summary>
		/// Raised by DoSave with SaveEventArgs carrying the link-file name, so handlers cast the
		/// EventArgs to read it.
		/// </summary>
		public event EventHandler SaveEnd;
		protected virtual void OnSaveEnd(EventArgs e)
		{
			if (SaveEnd != null)
			{
				SaveEnd(this, e);
			}
		}

		/// <summary>
		/// Raised by DoRead with ReadEventArgs, whose Successful flag tells the outcome.
		/// </summary>
		public event EventHandler ReadEnd;
		protected virtual void OnReadEnd(EventArgs e)
		{
			if (ReadEnd != null)
			{
				ReadEnd(this, e);
			}
		}

		public event EventHandler DeleteEnd;
		protected virtual void OnDeleteEnd(EventArgs e)
		{
			if (DeleteEnd != null)
			{
				DeleteEnd(this, e);
			}
		}

		/// <summary>
		/// Blocks until the user confirms the box.
		/// </summary>
		internal static void WinOut(string message)
		{
			MessageBox.Show(message, "iArchive", MessageBoxButtons.OK);
		}

		// Helper functions (access to configuration and login)

		internal static WormRaid NewWormRaid(bool normalHost)
		{
			// Chooses the primary or secondary configured host. An empty host, user name or
			// password throws the same configuration error before any request is made.
			string userName = "";
			string pw = "";
			string host = "";

			WormRaid wr = new WormRaid();
			
      if (normalHost)
        host = ConfigurationHolder.Instance.Host;
      else
        host = ConfigurationHolder.Instance.SecondaryHost;

			if (host == null || host.Length == 0)
				throw new Exception("The configured connection seems to be invalid !\r\nPlease try to reconfigure the connection.");

			if (host != null)
			{
				// Keeps the scheme, host and port of the configured address, and takes the path
				// from the proxy's built-in Url, because an absolute path passed to the Uri
				// constructor replaces the base path.
				Uri configHost = new Uri(host);
				Uri wormHost = new Uri(wr.Url);
				Uri resultUri = new Uri(configHost, wormHost.AbsolutePath);
				wr.Url = resultUri.AbsoluteUri;
			}

			// The policy sends a username token over the transport with a required action header.
			// MTOM encoding is on and the password is sent hashed.
			Policy policy = new Policy(new PolicyAssertion[] { });
			policy.Assertions.Add(new UsernameOverTransportAssertion());
			policy.Assertions.Add(new RequireActionHeaderAssertion());
			wr.SetPolicy(policy);
			wr.RequireMtom = true;

			userName = ConfigurationHolder.Instance.UserName;
			pw = ConfigurationHolder.Instance.Password;

			if (userName == null || userName.Length == 0)
				throw new Exception("The configured connection seems to be invalid !\r\nPlease try to reconfigure the connection.");
			
			if (pw == null || pw.Length == 0)
				throw new Exception("The configured connection seems to be invalid !\r\nPlease try to reconfigure the connection.");

			UsernameToken token = new UsernameToken(userName, pw, PasswordOption.SendHashed);

			wr.SetClientCredential<UsernameToken>(token);

			return wr;
		}

		/// <summary>
		/// Uses the given credentials without any checks. A null remoteHost leaves the proxy's
		/// built-in Url.
		/// </summary>
		internal static WormRaid NewWormRaid(string remoteHost, string remoteUser, string remotePassword)
		{
			WormRaid wr = new WormRaid();

			if (remoteHost != null)
			{
				Uri configHost = new Uri(remoteHost);
				Uri wormHost = new Uri(wr.Url);
				Uri resultUri = new Uri(configHost, wormHost.AbsolutePath);
				wr.Url = resultUri.AbsoluteUri;
			}

			Policy policy = new Policy(new PolicyAssertion[] { });
			policy.Assertions.Add(new UsernameOverTransportAssertion());
			policy.Assertions.Add(new RequireActionHeaderAssertion());
			wr.SetPolicy(policy);
			wr.RequireMtom = true;

			UsernameToken token = new UsernameToken(remoteUser, remotePassword, PasswordOption.SendHashed);

			wr.SetClientCredential<UsernameToken>(token);

			return wr;
		}

		// Utilities ...

		internal static bool CheckCscId(string cscId)
		{
			// Expects 14 digits starting with 20, with digit ranges checked per pair, then a
			// hyphen, 8 digits starting with 2, a hyphen and 128 hex digits: 152 characters in
			// all. Regex.Match throws on a null id.
			string pattern = @"^(20\d{2}[01]{1}\d{1}[0123]{1}\d{1}[012]{1}\d{1}[012345]{1}\d{1}[012345]{1}\d{1}-";
			pattern += @"2\d{3}[01]{1}\d{1}[0123]{1}\d{1}-";
			pattern += @"[\dabcdefABCDEF]{128})$";
			return Regex.Match(cscId, pattern).Success;
		}

    /// <summary>
    /// Scores a password from 0 to 100. Fewer than 4 characters scores 0.
    /// </summary>
    public static int CheckPasswordSecurity(string sPassword)
    {
      if (sPassword.Length < 4)
        return 0;

      int iPassword = 0;
      int iUpper = 0;
      int iLower = 0;
      int iDigit = 0;
      int iSpecial = 0;
      int iRepeated = 0;

      SortedList<char, char> distincter = new SortedList<char, char>();

      foreach (char c in sPassword)
      {
        try
        {
          // A repeated character makes SortedList.Add throw, so it counts only as a repeat and not
          // in any character class.
          distincter.Add(c, c);

          if (Char.IsDigit(c))
          {
            iDigit++;
          }
          else if (Char.IsLetter(c))
          {
            if (Char.IsUpper(c)) iUpper++;
            if (Char.IsLower(c)) iLower++;
          }
          else
          {
            iSpecial++;
          }
        }
        catch
        {
          iRepeated++;
        }
      }

      // Score digits
      int iDigitScore = iDigit * 10;
      // Each class adds a capped amount: digits 10 each up to 45, lowercase and uppercase 5 each
      // up to 30, other characters 12 each up to 50. The length is then added and 3 per repeat
      // subtracted, up to 55.
      if (iDigitScore > 45) iDigitScore = 45;
      iPassword = iPassword + iDigitScore;

      // Score lowercase
      int iLowerScore = iLower * 5;
      if (iLowerScore > 30) iLowerScore = 30;
      iPassword = iPassword + iLowerScore;

      // Score uppercase
      int iUpperScore = iUpper * 5;
      if (iUpperScore > 30) iUpperScore = 30;
      iPassword = iPassword + iUpperScore;

      // Score nonword
      int iSpecialScore = iSpecial * 12;
      if (iSpecialScore > 50) iSpecialScore = 50;
      iPassword = iPassword + iSpecialScore;

      // add length
      iPassword = iPassword + sPassword.Length;

      // penalty repeated characters
      int iRepeatedPenalty = iRepeated * 3;
      if (iRepeatedPenalty > 55) iRepeatedPenalty = 55;
      // For example, "Password" scores 5 for its uppercase letter, 30 for six distinct lowercase
      // letters, 8 for its length, and minus 3 for the repeated s, giving 40.
      iPassword = iPassword - iRepeatedPenalty;

      // normalize
      if (iPassword > 100) iPassword = 100;

      // penalty wordonly
      if (iPassword > 25)
      {
        // Above 25, a password made of only one class (only uppercase, only digits, only lowercase
        // or only other characters) is cut to 25.
        if (iDigit == 0 && iLower == 0 && iSpecial == 0)
          iPassword = 25;
        if (iUpper == 0 && iLower == 0 && iSpecial == 0)
          iPassword = 25;
        if (iDigit == 0 && iUpper == 0 && iSpecial == 0)
          iPassword = 25;
        if (iDigit == 0 && iLower == 0 && iUpper == 0)
          iPassword = 25;
      }

      // penalty no digits and no special characters
      if (iPassword > 50)
      {
        // Above 50, the score is capped at 50 when the password has neither digits nor other
        // characters, or is shorter than 6.
        if (iDigit == 0 && iSpecial == 0)
          iPassword = 50;
        if (sPassword.Length < 6) // only for small password
          iPassword = 50;
      }

      // For example, "aaaa" scores 5 + 4 - 9 = 0, and any negative result is clamped to 0.
      return (iPassword >= 0) ? iPassword : 0 ;
    }
	}
}
