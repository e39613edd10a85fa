/*
 * Shows a directory's file listing as a checkable table and archives the chosen files. The host
 * calls SetSettings and LoadTable, optionally SetComment, and then either calls StartSave itself
 * for automatic runs or lets the user press Save. Each successful save updates that file's
 * ListingFileInfo and its Status cell. The Close button raises Finish, and StartSave raises it
 * only when autoSave was given.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

namespace iMiniArchiver.DirectoryArchiving
{
    /// <summary>
    /// A table of the files to archive, a check box a row, with the comment and save settings.
    /// Each checked file that exists is saved as the next version of its link file.
    /// </summary>
    public class SaveControl : UserControl
    {
        /// <summary>
        /// This is the folder in which the new link files are named. LoadTable sets it, so
        /// LoadTable must run before StartSave.
        /// </summary>
        private string _directory;
        private bool _autoSave;
        private string _batchLogFile;

        private ListView listView1;
        private ColumnHeader chFileName;
        private ColumnHeader chLastModified;
        private ColumnHeader chSize;
        private ColumnHeader chStatus;
        private Label lComment;
        private TextBox tbComment;
        private CheckBox cbEncrypt;
        private CheckBox cbCompress;
        private CheckBox cbDeleteSource;
        private Button bSave;
        private Button bClose;
        private IContainer components = null;

        public SaveControl()
        {
            InitializeComponent();
        }

        internal void SetSettings(bool encrypt, bool compress, bool deleteSource, string batchLogFile)
        {
            cbEncrypt.Checked = encrypt;
            cbCompress.Checked = compress;
            cbDeleteSource.Checked = deleteSource;
            // The log path is only passed on to each Archiver, and the check boxes stay editable,
            // so the user may change them before Save.
            _batchLogFile = batchLogFile;
        }

        /// <summary>
        /// New and modified files that exist start checked.
        /// </summary>
        internal void LoadTable(List<ListingFileInfo> list, string directory, bool autoSave)
        {
            _directory = directory;
            _autoSave = autoSave;
            listView1.Items.Clear();
            foreach (ListingFileInfo lfi in list)
            {
                ListViewItem item = new ListViewItem(new string[] { lfi.FileName, lfi.LastModifiedTime, lfi.Size, lfi.GetStatusString() });
                // The tag carries the ListingFileInfo back to StartSave and to the save handler.
                item.Tag = lfi;
                // For example, an archived file that is unchanged starts unchecked, and so does a
                // new file that no longer exists on disk.
                item.Checked = lfi.File.Exists && (!lfi.IsArchived || lfi.IsModified);
                listView1.Items.Add(item);
            }
        }

        internal void SetComment(string comment)
        {
            tbComment.Text = comment;
        }

        /// <summary>
        /// Saves each checked file that exists with an Archiver of its own, whose cache serves
        /// one file only.
        /// </summary>
        internal void StartSave()
        {
            foreach (ListViewItem item in listView1.Items)
            {
                ListingFileInfo lfi = (ListingFileInfo)item.Tag;
                if (!item.Checked || !lfi.File.Exists)
                    continue;

                Archiver archiver = new Archiver();
                archiver.FileName = lfi.File.FullName;
                archiver.Comment = tbComment.Text;
                archiver.Encrypt = cbEncrypt.Checked;
                archiver.Compress = cbCompress.Checked;
                archiver.DeleteSource = cbDeleteSource.Checked;
                archiver.Password = ConfigurationHolder.Instance.DefaultPassword;
                archiver.CheckHash = true;
                archiver.AutoSave = _autoSave;
                archiver.BatchLogFile = _batchLogFile;
                // The link is named after the next version: for report.doc at version 3 this gives
                // report.doc.00004 plus Program.FILE_EXTENSION inside _directory. D5 pads to five
                // digits and only widens past 99999.
                archiver.ExpectedLinkFile = Path.Combine(_directory, String.Format("{0}.{1:D5}{2}", lfi.FileName, lfi.VersionNumber + 1, Program.FILE_EXTENSION));
                // lfi is declared inside the loop body, so each handler updates its own file's
                // info. SubItems[3] is the Status column, and the event args must be SaveEventArgs
                // for the cast to hold.
                archiver.SaveEnd += delegate(object sender, EventArgs e)
                {
                    lfi.SuccessfulSaved = true;
                    lfi.SaveLinkFileName = ((SaveEventArgs)e).LinkFileName;
                    lfi.AddNewLinkFile(lfi.SaveLinkFileName);
                    item.SubItems[3].Text = lfi.GetStatusString();
                };
                archiver.DoSave();
            }
            // Without autoSave the control stays up after saving, and Finish waits for the Close
            // button.
            if (_autoSave)
                OnFinish(EventArgs.Empty);
        }

        public event EventHandler Finish;
        protected virtual void OnFinish(EventArgs e)
        {
            if (Finish != null)
            {
                Finish(this, e);
            }
        }

        private void bSave_Click(object sender, EventArgs e)
        {
            StartSave();
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            OnFinish(EventArgs.Empty);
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
            this.listView1 = new System.Windows.Forms.ListView();
            this.chFileName = new System.Windows.Forms.ColumnHeader();
            this.chLastModified = new System.Windows.Forms.ColumnHeader();
            this.chSize = new System.Windows.Forms.ColumnHeader();
            this.chStatus = new System.Windows.Forms.ColumnHeader();
            this.lComment = new System.Windows.Forms.Label();
            this.tbComment = new System.Windows.Forms.TextBox();
            this.cbEncrypt = new System.Windows.Forms.CheckBox();
            this.cbCompress = new System.Windows.Forms.CheckBox();
            this.cbDeleteSource = new System.Windows.Forms.CheckBox();
            this.bSave = new System.Windows.Forms.Button();
            this.bClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // listView1
            // 
            this.listView1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.listView1.CheckBoxes = true;
            this.listView1.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.chFileName, this.chLastModified, this.chSize, this.chStatus });
            this.listView1.FullRowSelect = true;
            this.listView1.Location = new System.Drawing.Point(12, 12);
            this.listView1.Name = "listView1";
            this.listView1.Size = new System.Drawing.Size(728, 176);
            this.listView1.TabIndex = 0;
            this.listView1.View = System.Windows.Forms.View.Details;
            // 
            // chFileName
            // 
            this.chFileName.Text = "File";
            this.chFileName.Width = 340;
            // 
            // chLastModified
            // 
            this.chLastModified.Text = "Last modified";
            this.chLastModified.Width = 160;
            // 
            // chSize
            // 
            this.chSize.Text = "Size";
            this.chSize.Width = 100;
            // 
            // chStatus
            // 
            this.chStatus.Text = "Status";
            this.chStatus.Width = 100;
            // 
            // lComment
            // 
            this.lComment.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.lComment.AutoSize = true;
            this.lComment.Location = new System.Drawing.Point(12, 199);
            this.lComment.Name = "lComment";
            this.lComment.Text = "Comment:";
            // 
            // tbComment
            // 
            this.tbComment.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.tbComment.Location = new System.Drawing.Point(80, 196);
            this.tbComment.Name = "tbComment";
            this.tbComment.Size = new System.Drawing.Size(660, 20);
            this.tbComment.TabIndex = 1;
            // 
            // cbEncrypt
            // 
            this.cbEncrypt.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbEncrypt.AutoSize = true;
            this.cbEncrypt.Location = new System.Drawing.Point(12, 232);
            this.cbEncrypt.Name = "cbEncrypt";
            this.cbEncrypt.TabIndex = 2;
            this.cbEncrypt.Text = "Encrypt";
            // 
            // cbCompress
            // 
            this.cbCompress.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbCompress.AutoSize = true;
            this.cbCompress.Location = new System.Drawing.Point(100, 232);
            this.cbCompress.Name = "cbCompress";
            this.cbCompress.TabIndex = 3;
            this.cbCompress.Text = "Compress";
            // 
            // cbDeleteSource
            // 
            this.cbDeleteSource.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.cbDeleteSource.AutoSize = true;
            this.cbDeleteSource.Location = new System.Drawing.Point(200, 232);
            this.cbDeleteSource.Name = "cbDeleteSource";
            this.cbDeleteSource.TabIndex = 4;
            this.cbDeleteSource.Text = "Delete source";
            // 
            // bSave
            // 
            this.bSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bSave.Location = new System.Drawing.Point(584, 228);
            this.bSave.Name = "bSave";
            this.bSave.Size = new System.Drawing.Size(75, 23);
            this.bSave.TabIndex = 5;
            this.bSave.Text = "Save";
            this.bSave.UseVisualStyleBackColor = true;
            this.bSave.Click += new System.EventHandler(this.bSave_Click);
            // 
            // bClose
            // 
            this.bClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.bClose.Location = new System.Drawing.Point(665, 228);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(75, 23);
            this.bClose.TabIndex = 6;
            this.bClose.Text = "Close";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // SaveControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.Controls.Add(this.listView1);
            this.Controls.Add(this.lComment);
            this.Controls.Add(this.tbComment);
            this.Controls.Add(this.cbEncrypt);
            this.Controls.Add(this.cbCompress);
            this.Controls.Add(this.cbDeleteSource);
            this.Controls.Add(this.bSave);
            this.Controls.Add(this.bClose);
            this.Name = "SaveControl";
            this.Size = new System.Drawing.Size(752, 263);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
