using System;
using System.Windows.Forms;

namespace iMiniArchiver
{
    /// <summary>
    /// Shows a link file's information and restores or deletes its archived file.
    /// </summary>
    public class LoadForm : InfoForm
    {
        private string _linkFile;
        private bool _autoSave;
        private string _batchLogFile;

        private CheckBox cbCheckHash;
        private CheckBox cbStartApplication;
        private Button bRestore;
        private Button bDelete;

        public LoadForm(string linkFile, bool autoSave, bool checkHash, string batchLogFile)
        {
            InitializeComponent();
            _linkFile = linkFile;
            _autoSave = autoSave;
            _batchLogFile = batchLogFile;
            // Only the starting state of the box; the user can still change it before Restore is
            // pressed.
            cbCheckHash.Checked = checkHash;
            SetFileName(linkFile);
        }

        /// <summary>
        /// An Archiver for the link, with the password the link opened with.
        /// </summary>
        private Archiver NewArchiver()
        {
            Archiver archiver = new Archiver();
            archiver.FileName = _linkFile;
            // The CSC id comes from the link read without a password, while Password below is the
            // one the link opened with.
            archiver.CscID = EncryptionHelper.Instance.XMLGetValue(_linkFile).CscId;
            archiver.Password = EncryptionHelper.Instance.XMLPassword(_linkFile);
            return archiver;
        }

        /// <summary>
        /// With autoSave the restore starts as soon as the form shows, with the check boxes in
        /// their starting state, and the form closes itself on ReadEnd.
        /// </summary>
        private void LoadForm_Shown(object sender, EventArgs e)
        {
            if (_autoSave)
                bRestore_Click(this, EventArgs.Empty);
        }

        private void bRestore_Click(object sender, EventArgs e)
        {
            // Host and remote credentials are taken from the link's stored info, not from the
            // form.
            ArchiveFileInfo info = EncryptionHelper.Instance.XMLGetValue(_linkFile);
            Archiver archiver = NewArchiver();
            archiver.CheckHash = cbCheckHash.Checked;
            archiver.StartApplication = cbStartApplication.Checked;
            archiver.RemoteHost = info.Host;
            archiver.RemoteUser = info.RemoteUser;
            archiver.RemotePassword = info.RemotePassword;
            archiver.AutoSave = _autoSave;
            archiver.BatchLogFile = _batchLogFile;
            // The form closes only when ReadEnd is raised.
            archiver.ReadEnd += delegate { this.Close(); };
            archiver.DoRead();
        }

        private void bDelete_Click(object sender, EventArgs e)
        {
            Archiver archiver = NewArchiver();
            archiver.DeleteEnd += delegate { this.Close(); };
            archiver.DoDelete();
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.cbCheckHash = new System.Windows.Forms.CheckBox();
            this.cbStartApplication = new System.Windows.Forms.CheckBox();
            this.bRestore = new System.Windows.Forms.Button();
            this.bDelete = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // cbCheckHash
            // 
            this.cbCheckHash.AutoSize = true;
            this.cbCheckHash.Location = new System.Drawing.Point(12, 227);
            this.cbCheckHash.Name = "cbCheckHash";
            this.cbCheckHash.TabIndex = 2;
            this.cbCheckHash.Text = "Check hash";
            // 
            // cbStartApplication
            // 
            this.cbStartApplication.AutoSize = true;
            this.cbStartApplication.Location = new System.Drawing.Point(110, 227);
            this.cbStartApplication.Name = "cbStartApplication";
            this.cbStartApplication.TabIndex = 3;
            this.cbStartApplication.Text = "Open after restore";
            // 
            // bRestore
            // 
            this.bRestore.Location = new System.Drawing.Point(335, 224);
            this.bRestore.Name = "bRestore";
            this.bRestore.Size = new System.Drawing.Size(75, 23);
            this.bRestore.TabIndex = 4;
            this.bRestore.Text = "Restore";
            this.bRestore.UseVisualStyleBackColor = true;
            this.bRestore.Click += new System.EventHandler(this.bRestore_Click);
            // 
            // bDelete
            // 
            this.bDelete.Location = new System.Drawing.Point(416, 224);
            this.bDelete.Name = "bDelete";
            this.bDelete.Size = new System.Drawing.Size(75, 23);
            this.bDelete.TabIndex = 5;
            this.bDelete.Text = "Delete";
            this.bDelete.UseVisualStyleBackColor = true;
            this.bDelete.Click += new System.EventHandler(this.bDelete_Click);
            // 
            // LoadForm
            // 
            this.AcceptButton = this.bRestore;
            this.Controls.Add(this.cbCheckHash);
            this.Controls.Add(this.cbStartApplication);
            this.Controls.Add(this.bRestore);
            this.Controls.Add(this.bDelete);
            this.Name = "LoadForm";
            this.Text = "valdeVan Mini Archiver - Restore";
            this.Shown += new System.EventHandler(this.LoadForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
