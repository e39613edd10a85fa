/*
 * Starts the archiver as a single instance and picks one window from the command line. Switches
 * set flags for the forms, and all other arguments are joined with spaces into one path, so a path
 * the shell split at spaces is put back together. The path decides the form: archive files,
 * sometimes through a temporary copy, open an info or load form; files under 10 MB open a save
 * form; directories open a directory save form; and no path or "-i" opens the configuration form.
 * Whether the run ends normally or by an exception, the finally block deletes any temporary copy,
 * disposes the form and releases the mutex.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Net.NetworkInformation;
using System.Windows.Forms;
using Microsoft.Win32;


namespace iMiniArchiver
{
	internal class Program
	{

        /// <summary>
        /// Archive extension; Main checks both the full extension and its first four characters.
        /// </summary>
        public const String FILE_EXTENSION = ".valdeVan";
		/// <summary>
		/// Named mutex held for the whole run so that a second start of the program detects the
		/// first one.
		/// </summary>
		internal static Mutex mutexObj = null;

		/// <summary>
		/// Der Haupteinstiegspunkt für die Anwendung.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Form myForm = null;
			bool mutexOne = false;
            String comment = "";
            String logFile = "";
            String tempCopyFile = null;
            bool autoSave = false;
            bool usedFirstTime = false;
            bool encrypt = false;
            bool compress = false;
            bool deleteSource = false;
            bool checkHash = false;

			try
			{
                // Passing true asks for ownership at once; mutexOne reports whether this process
                // got it, and only then is the mutex released in finally.
                mutexObj = new Mutex(true, "valdeVan Mini Archiver only One-Instance Startupcheck", out mutexOne);
				if (!mutexOne)
				{
					MessageBox.Show("There is an other instance of the valdeVan Mini Archiver already running.\r\nPlease exit before starting a new instance.", "Already running", MessageBoxButtons.OK, MessageBoxIcon.Hand);
				}
				else
				{

                    string strPath = "";
					foreach (String arg in args)
					{
						if (arg.Equals("-h") || arg.Equals("/h"))
						{
							HelpForm helpForm = new HelpForm();
                            // The return still passes through finally, so the mutex is released
                            // once the help window closes.
                            Application.Run(helpForm);
                            return;
						}
                        else if (arg.Equals("-b") || arg.Equals("/b"))
                            autoSave = true;
                        else if (arg.Equals("-s") || arg.Equals("/s"))
                            usedFirstTime = true;
                        else if (arg.Equals("-e") || arg.Equals("/e"))
                            encrypt = true;
                        else if (arg.Equals("-c") || arg.Equals("/c"))
                            compress = true;
                        else if (arg.Equals("-d") || arg.Equals("/d"))
                            deleteSource = true;
                        else if (arg.Equals("-f") || arg.Equals("/f"))
                            checkHash = true;
                        else if (arg.StartsWith("-t:") || arg.StartsWith("/t:"))
						{
                            // Substring(3) drops the three-character prefix, so "-t:weekly" gives
                            // the comment "weekly".
                            comment = arg.Substring(3);
						}
                        else if (arg.StartsWith("-l:") || arg.StartsWith("/l:"))
                        {
                            logFile = arg.Substring(3);
                            // An existing log file is deleted so each run starts with an empty
                            // log.
                            if (File.Exists(logFile))
                                File.Delete(logFile);
                        }
                        else
                        {
                            // The trailing space is trimmed after the loop; the arguments "C:\My"
                            // and "Docs" become "C:\My Docs".
                            strPath += arg + " ";
                        }
					}
                    strPath = strPath.Trim();

					// A path starting with "-i" is not treated as a file and falls through to the
					// configuration form, which then runs its install step.
					if (strPath.Length > 0 && !strPath.StartsWith("-i"))
					{
                        FileInfo file = new FileInfo(strPath);
                        #region handle zip files
                        // Only the first four characters of the extension are compared, ignoring
                        // case, so any name ending in ".val" is passed through CheckCopyTempFile
                        // first.
                        if (file.FullName.EndsWith(FILE_EXTENSION.Substring(0, 4), StringComparison.InvariantCultureIgnoreCase)) {
                            // first check this file, perhaps we have to unzip it
                            file = new FileInfo(Misc.CheckCopyTempFile(file));
                            // A different path means a temporary copy was made; it is remembered
                            // in tempCopyFile so the finally block deletes it.
                            if (!file.FullName.Equals(Path.GetFullPath(strPath)))
                            {
                                tempCopyFile = file.FullName;
                                // Setting myForm here makes the load and save branches below skip
                                // this file, and the temporary copy is shown in the info form.
                                myForm = new InfoForm();
                                ((InfoForm)myForm).SetFileName(file.FullName);
                            } 
                        }
                        #endregion
                        #region temp file handling
                        if (file.FullName.EndsWith(FILE_EXTENSION) && myForm==null)
						{
                            // Matches names such as "00003(2).valdeVan" or "00003 (2).valdeVan": a
                            // five digit version followed by a bracketed copy counter.
                            Regex r1 = new Regex(@"(?<COUNT>[\d]{5})[\.\ ]?(\([\d]+\))[\.]?valdeVan");
                            
                            // Files whose names carry a copy counter, or that come from the
                            // browser cache folder, are copied to a temporary file and shown in
                            // the info form instead of being loaded.
                            if(r1.Match(file.Name).Success || file.FullName.Contains("Temporary Internet Files"))
                            {
                                file = new FileInfo(Misc.GetCopyTempFile(file));
                                if (!file.FullName.Equals(strPath))
                                    tempCopyFile = file.FullName;
                            myForm = new InfoForm();
                            ((InfoForm)myForm).SetFileName(file.FullName);
                            } else {
							    // Any other archive file is opened for loading with the auto-save,
							    // hash-check and log options from the switches.
							    myForm = new LoadForm(file.FullName, autoSave, checkHash, logFile);
                            }
						}
                        #endregion
                        #region save
                        else if (myForm == null)
						{
                            try
                            {
                                // The limit is 10 * 1024 * 1024 = 10,485,760 bytes, so a file of
                                // exactly that size is rejected.
                                if (file.Length < 1024 * 1024 * 10)
                                {
                                    String[] filenames = new String[1] {strPath};
                                    myForm = new SaveForm(filenames, autoSave, comment, encrypt, compress, deleteSource, logFile);
                                }
                                else
                                {
                                    MessageBox.Show("Files greater than 10 MB are not supported.", "valdeVan Mini Archiver", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                                    Environment.Exit(-1);
                                }
                            }
                            #region handle directory archiving
                            catch (FileNotFoundException)
                            {
                                // Reading Length on a path that is not an existing file throws
                                // FileNotFoundException, which is how a directory path reaches
                                // this branch; if no directory exists either, the exception goes
                                // on to the outer handler.
                                DirectoryInfo dir = new DirectoryInfo(strPath);
                                if (dir.Exists)
                                {
                                    myForm = new iMiniArchiver.DirectoryArchiving.DirectorySaveForm(dir, autoSave, comment, encrypt, compress, deleteSource, logFile);
                                }
                                else
                                    throw;
                            }
                            #endregion
                        }
                        #endregion
					}
					else
					{
                        myForm = new ConfigForm();
                        if(strPath.StartsWith("-i"))
                            ((ConfigForm)myForm).Install();
					}

                    if(myForm!=null)
                        Application.Run(myForm);
				}
			}
			catch (Exception ex)
			{
				string strMessage = ex.Message;
				// Any startup failure is shown in this dialog, and the process exit code is set to
				// -1.
				ConnectionError newConnectionError = new ConnectionError("Unexpected error", strMessage, ex, null);
				newConnectionError.ShowDialog();
				// the exit code is set rather than exiting here, so the finally block still runs
				Environment.ExitCode = -1;
			}
			finally
			{
                try
                {
                    // Deletion errors are ignored so that disposing the form and releasing the
                    // mutex still happen.
                    if (tempCopyFile != null && File.Exists(tempCopyFile))
                        File.Delete(tempCopyFile);
                }
                catch { }

                if (myForm != null)
                {
                    myForm.Dispose();
                    myForm = null;
                }
				if (mutexObj != null)
				{
                    // Only the owning thread may release a mutex, so a process that found another
                    // instance running leaves it alone.
                    if (mutexOne)
                        mutexObj.ReleaseMutex();
					mutexObj = null;
				}
                System.GC.WaitForPendingFinalizers();
                System.GC.Collect();
			}
		}
	}
}
