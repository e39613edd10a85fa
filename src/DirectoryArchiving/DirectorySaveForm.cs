/*
 * Lists the top-level files of one directory and hands them to a SaveControl that performs the
 * save. When the form is shown, the progress bar's maximum is set to the file count and LoadFiles
 * runs on a separate thread. LoadFiles builds ListingFileInfo entries, attaches link files to
 * their base entries, and reports each file through Invoke-based helpers that run on the UI
 * thread. OpenSaveControl then replaces the progress view with the SaveControl and, in auto-save
 * mode, starts the save at once. Finishing or cancelling ends the whole process.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Threading;

namespace iMiniArchiver.DirectoryArchiving
{
    public class DirectorySaveForm : Form
    {
        /// <summary>
        /// Set only by the parameterized constructor; Shown and LoadFiles both read it.
        /// </summary>
        DirectoryInfo dir;
        bool autoSave;
        string cmdComment;
        string batchLogFile;

        private SaveControl saveControl1;
        private ProgressBar progressBar1;
        private Label label1;
        private Button button1;
        private IContainer components = null;

        public DirectorySaveForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The save options reach the SaveControl only in auto-save mode; otherwise SetSettings is
        /// not called.
        /// </summary>
        public DirectorySaveForm(DirectoryInfo dir, bool autoSave, string cmdComment, bool encrypt, bool compress, bool deleteSource, string batchLogFile)
        {
            InitializeComponent();
            this.dir = dir;
            this.autoSave = autoSave;
            this.cmdComment = cmdComment;
            if (autoSave)
            {
                saveControl1.SetSettings(encrypt, compress, deleteSource, batchLogFile);
            }
        }

        private void LoadFiles()
        {
            List<ListingFileInfo> list = new List<ListingFileInfo>();
            List<string> linkFiles = new List<string>();
            // Maps a file name to its entry so that the second pass can attach each link file to
            // the matching base file.
            Dictionary<string, ListingFileInfo> dict = new Dictionary<string, ListingFileInfo>();
            ListingFileInfo lfi;

            // Files ending in ".valdeVan" are collected as link files. Other files are listed only
            // if smaller than 10485760 bytes (10 MiB); larger ones are skipped without a message.
            foreach (System.IO.FileInfo fi in dir.GetFiles("*", SearchOption.TopDirectoryOnly))
            {
                if (fi.FullName.EndsWith(Program.FILE_EXTENSION))
                {
                    linkFiles.Add(fi.Name);
                }
                else if(fi.Length < 10485760L)
                {
                    try
                    {
                        lfi = new ListingFileInfo(fi, false);
                        list.Add(lfi);
                        dict.Add(fi.Name, lfi);
                    }
                    catch (UnauthorizedAccessException)
                    {
                    }
                }
                // Runs for every file, including link, skipped and unreadable ones, so the steps
                // match the file count set as the bar's Maximum in Shown.
                IncreaseProgressBar(fi.Name);
            }

            foreach (string link in linkFiles)
            {
                // A link name has at least 15 characters; a shorter one is skipped. The base name is
                // what remains after dropping the last 15, so a 20-character link name gives the
                // first 5.
                if (link.Length < 15)
                    continue;
                string name = link.Substring(0, link.Length - 15);
                // A base file that was listed gets the link added. A base file that is absent,
                // over the size limit or unreadable is not in dict, so a new entry is created with
                // true as the second argument and the link is added to it. Later links with the
                // same base name then find that entry.
                if (dict.ContainsKey(name))
                    dict[name].AddNewLinkFile(Path.Combine(dir.FullName, link));
                else
                {
                    lfi = new ListingFileInfo(new FileInfo(Path.Combine(dir.FullName, name)), true);
                    lfi.AddNewLinkFile(Path.Combine(dir.FullName, link));
                    list.Add(lfi);
                    dict.Add(name, lfi);
                }
            }

            // Called on the worker thread; OpenSaveControl moves the work to the UI thread.
            OpenSaveControl(list, dir.FullName);
        }

        #region Delegate OpenSaveControl
        delegate void OpenSaveControlDel(List<ListingFileInfo> list, string directory);

        private void OpenSaveControl(List<ListingFileInfo> list, string directory)
        {
            // LoadFiles calls this from its worker thread, so the call is re-sent to the UI thread
            // with Invoke, which blocks the worker until the UI update completes.
            if (this.InvokeRequired)
                this.Invoke(new OpenSaveControlDel(OpenSaveControl), new object[] { list, directory });
            else
            {
                button1.Visible = false;
                label1.Visible = false;
                progressBar1.Visible = false;
                saveControl1.Dock = DockStyle.Fill;
                saveControl1.Visible = true;
                // The comment passed to the constructor is applied after the table is loaded, and
                // in auto-save mode StartSave follows with no user input.
                saveControl1.LoadTable(list, directory, autoSave);
                saveControl1.SetComment(cmdComment);
                if (autoSave)
                    saveControl1.StartSave();
            }
        }
        #endregion

        #region Delegate IncreaseProgressBar
        delegate void IncreaseProgressBarDel(string fname);

        private void IncreaseProgressBar(string fname)
        {
            if (this.InvokeRequired)
                this.Invoke(new IncreaseProgressBarDel(IncreaseProgressBar), new object[] { fname });
            else
            {
                progressBar1.Value++;
                // Names of 100 characters or more are cut to their first 97 characters plus an
                // ellipsis, so a 120-character name shows 97 characters followed by "...".
                if (fname.Length < 100)
                    label1.Text = String.Format("Loading: {0}", fname);
                else
                    label1.Text = String.Format("Loading: {0}...", fname.Substring(0, 97));
            }
        }
        #endregion

        /// <summary>
        /// The Cancel button is wired here as well. Close runs the FormClosing handler first, and
        /// then Environment.Exit ends the process, including a loading thread that may still be
        /// running.
        /// </summary>
        private void saveControl1_Finish(object sender, EventArgs e)
        {
            this.Close();
            Environment.Exit(0);
        }

		private string _directoryName = null;

        /// <summary>
        /// Saves the shared configuration whenever the form closes, including the close in
        /// saveControl1_Finish.
        /// </summary>
        private void DirectorySaveForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            ConfigurationHolder.Instance.Save();
        }

        private void DirectorySaveForm_Shown(object sender, EventArgs e)
        {
            // The maximum comes from a directory listing taken here, before LoadFiles lists the
            // directory again on the worker thread. Starting the thread in Shown lets the window
            // appear before loading begins.
            progressBar1.Maximum = dir.GetFiles("*", SearchOption.TopDirectoryOnly).Length; 
            Thread thread = new Thread(new ThreadStart(LoadFiles));
            thread.Start();
        }

        #region Component Designer generated code
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DirectorySaveForm));
            this.progressBar1 = new System.Windows.Forms.ProgressBar();
            this.label1 = new System.Windows.Forms.Label();
            this.saveControl1 = new SaveControl();
            this.button1 = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // progressBar1
            // 
            this.progressBar1.Location = new System.Drawing.Point(12, 12);
            this.progressBar1.Name = "progressBar1";
            this.progressBar1.Size = new System.Drawing.Size(730, 23);
            this.progressBar1.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 38);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(16, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "...";
            // 
            // saveControl1
            // 
            this.saveControl1.BackColor = System.Drawing.Color.White;
            this.saveControl1.Location = new System.Drawing.Point(-10, 100);
            this.saveControl1.Name = "saveControl1";
            this.saveControl1.Size = new System.Drawing.Size(752, 273);
            this.saveControl1.TabIndex = 0;
            this.saveControl1.Visible = false;
            this.saveControl1.Finish += new System.EventHandler(this.saveControl1_Finish);
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(667, 59);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 3;
            this.button1.Text = "Cancel";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.saveControl1_Finish);
            // 
            // DirectorySaveForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(764, 285);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.progressBar1);
            this.Controls.Add(this.saveControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MinimumSize = new System.Drawing.Size(772, 312);
            this.Name = "DirectorySaveForm";
            this.Text = "Save Directory";
            this.Shown += new System.EventHandler(this.DirectorySaveForm_Shown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DirectorySaveForm_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
