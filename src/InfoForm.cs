/*
 * Fills a two-column, headerless list with the fields of an ArchiveFileInfo decoded from a link
 * file. SetFileName first tries EncryptionHelper's one-argument read. On a CryptographicException
 * it prompts through AskPassword and reads again with that password, and then the rows are rebuilt
 * in a fixed order.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Security.Cryptography;
using System.Windows.Forms;

namespace iMiniArchiver
{
    /// <summary>
    /// Shows what a link file tells of its archived file, read-only.
    /// </summary>
    public class InfoForm : Form
    {
        private ListView lvInfo;
        private ColumnHeader chName;
        private ColumnHeader chValue;
        private Button bClose;
        private IContainer components = null;

        public InfoForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Reads the link with the default password; a link keyed with another one asks for it.
        /// </summary>
        public void SetFileName(string linkFile)
        {
            // info is assigned on both paths that reach the code below.
            ArchiveFileInfo info;
            try
            {
                info = EncryptionHelper.Instance.XMLGetValue(linkFile);
            }
            catch (CryptographicException)
            {
                // A second failure is not caught here and leaves the method before the list is
                // cleared, so the earlier rows stay.
                info = EncryptionHelper.Instance.XMLGetValue(linkFile, AskPassword(linkFile));
            }

            lvInfo.Items.Clear();
            AddInfo("File name", info.Filename);
            AddInfo("Folder", info.Directory);
            AddInfo("Size", Misc.GetSizeString(info.Filesize));
            // Times use the current culture's full format, while the retention line shows the date
            // only.
            AddInfo("Created", info.CreationTime.ToString());
            AddInfo("Last modified", info.LastModifiedTime.ToString());
            AddInfo("Last accessed", info.LastAccessTime.ToString());
            AddInfo("Owner", info.Owner);
            AddInfo("Comment", info.Comment);
            AddInfo("Archived", info.CscCreationTime.ToString());
            AddInfo("Retention until", info.CscRetentionTime.ToShortDateString());
        }

        private void AddInfo(string name, string value)
        {
            // Each row's first string fills the label column and the second the value column.
            lvInfo.Items.Add(new ListViewItem(new string[] { name, value }));
        }

        private static string AskPassword(string linkFile)
        {
            Form dialog = new Form();
            TextBox tbPassword = new TextBox();
            Button bOk = new Button();
            tbPassword.SetBounds(12, 12, 276, 20);
            tbPassword.UseSystemPasswordChar = true;
            bOk.SetBounds(213, 40, 75, 23);
            bOk.Text = "OK";
            bOk.DialogResult = DialogResult.OK;
            dialog.AcceptButton = bOk;
            dialog.ClientSize = new Size(300, 75);
            dialog.Controls.AddRange(new Control[] { tbPassword, bOk });
            dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
            dialog.StartPosition = FormStartPosition.CenterScreen;
            dialog.Text = "Password of " + Path.GetFileName(linkFile);
            // The dialog result is ignored: whatever the box holds when the window closes, by OK,
            // Enter or the close box, is returned, possibly empty.
            dialog.ShowDialog();
            return tbPassword.Text;
        }

        private void bClose_Click(object sender, EventArgs e)
        {
            // CancelButton also routes Escape to this close.
            this.Close();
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
            this.lvInfo = new System.Windows.Forms.ListView();
            this.chName = new System.Windows.Forms.ColumnHeader();
            this.chValue = new System.Windows.Forms.ColumnHeader();
            this.bClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lvInfo
            // 
            this.lvInfo.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] { this.chName, this.chValue });
            this.lvInfo.FullRowSelect = true;
            this.lvInfo.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvInfo.Location = new System.Drawing.Point(12, 12);
            this.lvInfo.Name = "lvInfo";
            this.lvInfo.Size = new System.Drawing.Size(560, 200);
            this.lvInfo.TabIndex = 1;
            this.lvInfo.View = System.Windows.Forms.View.Details;
            // 
            // chName
            // 
            this.chName.Width = 120;
            // 
            // chValue
            // 
            this.chValue.Width = 420;
            // 
            // bClose
            // 
            this.bClose.Location = new System.Drawing.Point(497, 224);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(75, 23);
            this.bClose.TabIndex = 0;
            this.bClose.Text = "Close";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // InfoForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.bClose;
            this.ClientSize = new System.Drawing.Size(584, 259);
            this.Controls.Add(this.lvInfo);
            this.Controls.Add(this.bClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InfoForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "valdeVan Mini Archiver - Link";
            this.ResumeLayout(false);

        }
        #endregion
    }
}
