using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using iMiniArchiver.DirectoryArchiving;

namespace iMiniArchiver
{
    /// <summary>
    /// Archives the given file(s) through a SaveControl; each file is listed with its existing
    /// link files, so a changed file is saved as the next version.
    /// </summary>
    public class SaveForm : Form
    {
        bool autoSave;

        private SaveControl saveControl1;
        private IContainer components = null;

        /// <summary>
        /// Save settings are passed on only when saving automatically; otherwise the SaveControl
        /// keeps its own.
        /// </summary>
        public SaveForm(string[] fileNames, bool autoSave, string comment, bool encrypt, bool compress, bool deleteSource, string batchLogFile)
        {
            InitializeComponent();
            this.autoSave = autoSave;
            if (autoSave)
            {
                saveControl1.SetSettings(encrypt, compress, deleteSource, batchLogFile);
            }

            List<ListingFileInfo> list = new List<ListingFileInfo>();
            FileInfo fi = null;
            foreach (string fileName in fileNames)
            {
                fi = new FileInfo(fileName);
                ListingFileInfo lfi = new ListingFileInfo(fi, false);
                foreach (FileInfo link in fi.Directory.GetFiles(fi.Name + ".?????" + Program.FILE_EXTENSION))
                    lfi.AddNewLinkFile(link.FullName);
                list.Add(lfi);
            }
            saveControl1.LoadTable(list, fi.DirectoryName, autoSave);
            saveControl1.SetComment(comment);
        }

        private void SaveForm_Shown(object sender, EventArgs e)
        {
            if (autoSave)
                saveControl1.StartSave();
        }

        private void saveControl1_Finish(object sender, EventArgs e)
        {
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
            this.saveControl1 = new SaveControl();
            this.SuspendLayout();
            // 
            // saveControl1
            // 
            this.saveControl1.BackColor = System.Drawing.Color.White;
            this.saveControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.saveControl1.Location = new System.Drawing.Point(0, 0);
            this.saveControl1.Name = "saveControl1";
            this.saveControl1.Size = new System.Drawing.Size(764, 285);
            this.saveControl1.TabIndex = 0;
            this.saveControl1.Finish += new System.EventHandler(this.saveControl1_Finish);
            // 
            // SaveForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(764, 285);
            this.Controls.Add(this.saveControl1);
            this.MinimumSize = new System.Drawing.Size(772, 312);
            this.Name = "SaveForm";
            this.Text = "Save File";
            this.Shown += new System.EventHandler(this.SaveForm_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
