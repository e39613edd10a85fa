/*
 * Shows a fixed usage text in a read-only monospaced box. The text is set once in
 * InitializeComponent, so any change to the accepted switches needs a matching edit there.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace iMiniArchiver
{
    /// <summary>
    /// Lists the command line as Program reads it.
    /// </summary>
    public class HelpForm : Form
    {
        private TextBox tbHelp;
        private Button bClose;
        private IContainer components = null;

        public HelpForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// AcceptButton and CancelButton both point at this button, so Enter and Escape close the
        /// window too.
        /// </summary>
        private void bClose_Click(object sender, EventArgs e)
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
            this.tbHelp = new System.Windows.Forms.TextBox();
            this.bClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // tbHelp
            // 
            this.tbHelp.BackColor = System.Drawing.Color.White;
            this.tbHelp.Font = new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 9F);
            this.tbHelp.Location = new System.Drawing.Point(12, 12);
            this.tbHelp.Multiline = true;
            this.tbHelp.Name = "tbHelp";
            this.tbHelp.ReadOnly = true;
            this.tbHelp.Size = new System.Drawing.Size(560, 290);
            this.tbHelp.TabIndex = 1;
            this.tbHelp.Text = "iMiniArchiver [switches] [file | folder | link file]\r\n\r\n" +
                "  file         archive the file (up to 10 MB)\r\n" +
                "  folder       archive the files of the folder\r\n" +
                "  link file    restore or delete the archived file (*.valdeVan)\r\n" +
                "  (nothing)    open the configuration window\r\n\r\n" +
                "  -i           install (file type and 'Send To' shortcut)\r\n" +
                "  -h           this help\r\n" +
                "  -b           batch: no questions, errors go to the log\r\n" +
                "  -t:<comment> comment of the archived files\r\n" +
                "  -e           encrypt\r\n" +
                "  -c           compress\r\n" +
                "  -d           delete the source after archiving\r\n" +
                "  -f           check the hash on restore\r\n" +
                "  -l:<file>    log file\r\n\r\n" +
                "Each switch may also be written with '/', e.g. /b.";
            // 
            // bClose
            // 
            this.bClose.Location = new System.Drawing.Point(497, 312);
            this.bClose.Name = "bClose";
            this.bClose.Size = new System.Drawing.Size(75, 23);
            this.bClose.TabIndex = 0;
            this.bClose.Text = "Close";
            this.bClose.UseVisualStyleBackColor = true;
            this.bClose.Click += new System.EventHandler(this.bClose_Click);
            // 
            // HelpForm
            // 
            this.AcceptButton = this.bClose;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.bClose;
            this.ClientSize = new System.Drawing.Size(584, 347);
            this.Controls.Add(this.bClose);
            this.Controls.Add(this.tbHelp);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "HelpForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "valdeVan Mini Archiver - Help";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
