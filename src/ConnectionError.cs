/*
 * Shows a fixed-size error dialog for a failed operation and appends the same report to a log file
 * beside the executable. The main constructor builds a report from the message, the exception and
 * up to two inner exceptions. It puts the report in a read-only text box and writes it through
 * LogError before the form is shown. The dialog starts at 600x140, with the text box below the
 * visible area, and the Details button switches the locked size between 600x140 and 600x420 to
 * reveal or hide it.
 */
using System;
using System.Text;
using System.IO;
using System.Windows.Forms;
using System.Threading;

using System.ComponentModel;
using System.Drawing;

namespace iMiniArchiver
{
    public class ConnectionError : Form
    {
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConnectionError));
            this.bOk = new System.Windows.Forms.Button();
            this.bDetails = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.tbError = new System.Windows.Forms.TextBox();
            this.labelIP = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // bOk
            // 
            this.bOk.BackColor = System.Drawing.Color.WhiteSmoke;
            this.bOk.Location = new System.Drawing.Point(424, 83);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(75, 23);
            this.bOk.TabIndex = 0;
            this.bOk.Text = "OK";
            this.bOk.UseVisualStyleBackColor = false;
            this.bOk.Click += new System.EventHandler(this.bOk_Click);
            // 
            // bDetails
            // 
            this.bDetails.BackColor = System.Drawing.Color.WhiteSmoke;
            this.bDetails.Location = new System.Drawing.Point(505, 83);
            this.bDetails.Name = "bDetails";
            this.bDetails.Size = new System.Drawing.Size(75, 23);
            this.bDetails.TabIndex = 1;
            this.bDetails.Text = "Details >>";
            this.bDetails.UseVisualStyleBackColor = false;
            this.bDetails.Click += new System.EventHandler(this.bDetails_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.MaximumSize = new System.Drawing.Size(575, 50);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(35, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "label1";
            // 
            // tbError
            // 
            this.tbError.Location = new System.Drawing.Point(12, 129);
            this.tbError.Multiline = true;
            this.tbError.Name = "tbError";
            this.tbError.ReadOnly = true;
            this.tbError.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.tbError.Size = new System.Drawing.Size(568, 252);
            this.tbError.TabIndex = 3;
            // 
            // labelIP
            // 
            this.labelIP.AutoSize = true;
            this.labelIP.Location = new System.Drawing.Point(12, 88);
            this.labelIP.Name = "labelIP";
            this.labelIP.Size = new System.Drawing.Size(32, 13);
            this.labelIP.TabIndex = 4;
            this.labelIP.Text = "Host:";
            this.labelIP.Visible = false;
            // 
            // ConnectionError
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.ClientSize = new System.Drawing.Size(592, 113);
            this.Controls.Add(this.labelIP);
            this.Controls.Add(this.tbError);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.bDetails);
            this.Controls.Add(this.bOk);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(600, 140);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(600, 140);
            this.Name = "ConnectionError";
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "ConnectionError";
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private Button bOk;
        private Button bDetails;
        private Label label1;
        private TextBox tbError;
        /// <summary>
        /// The Details button's text doubles as the expanded/collapsed state: DETAIL_IN means
        /// collapsed, which matches the text set in InitializeComponent.
        /// </summary>
        private static readonly string DETAIL_IN = "Details >>";
        private static readonly string DETAIL_OUT = "Details <<";
        private Label labelIP;
        private IContainer components = null;

        /// <summary>
        /// Reorders its arguments for the main constructor, which takes the title first, and passes
        /// an empty extended message.
        /// </summary>
        public ConnectionError(string message, string title, Exception ex, string host)
            : this(title, message, ex, "", host)
        {
        }

        /// <summary>
        /// Passes a null host, so the host label keeps its hidden default.
        /// </summary>
        public ConnectionError(string message, string title, Exception ex)
            : this(message, title, ex, null)
        {
        }

        private bool _noClose;

		public bool NoClose
		{
			get { return _noClose; }
			set { _noClose = value; }
		}

        /// <summary>
        /// message and ex are read without null checks, so both must be non-null; extendedMessage
        /// is appended as the last part of the report.
        /// </summary>
        public ConnectionError(string title, string message, Exception ex, string extendedMessage, string host)
        {
            InitializeComponent();

            this.Text = title;
            // Breaks the message into label lines of at most 100 characters and keeps at most 300
            // characters: a 250-character message becomes lines of 100, 100 and 50, and a
            // 350-character one becomes three 100-character lines followed by [...].
            if (message.Length < 100)
            {
                label1.Text = message;
            }
            else if (message.Length < 200)
            {
                label1.Text = message.Substring(0, 100) + "\r\n" + message.Substring(100);
            }
            else if (message.Length < 300)
            {
                label1.Text = message.Substring(0, 100) + "\r\n" + message.Substring(100, 100) + "\r\n" + message.Substring(200);
            }
            else
            {
                label1.Text = message.Substring(0, 100) + "\r\n" + message.Substring(100, 100) + "\r\n" + message.Substring(200, 100) + "\r\n[...]";
            }

            // The host label is revealed only for a non-empty host.
            if (host != null && host.Length > 0)
            {
                labelIP.Text = host;
                labelIP.Visible = true;
            }

            StringBuilder str = new StringBuilder();
            str.Append(message).AppendLine();
            str.Append("------------------------------ Details ------------------------------").AppendLine();
            // Only the outer exception's type name is written; inner exceptions contribute just
            // their message and stack trace, and anything nested deeper than two levels is left
            // out.
            str.Append(ex.GetType().Name).AppendLine();
            str.Append(ex.Message).Append("\r\n\r\n").Append(ex.StackTrace);
            if (ex.InnerException != null)
            {
                str.AppendLine().AppendLine();
                str.Append("------------------------------ Inner Exception ------------------------------");
                str.AppendLine().AppendLine();
                Exception iEx = ex.InnerException;
                str.Append(iEx.Message).Append("\r\n\r\n").Append(iEx.StackTrace);
                if (iEx.InnerException != null)
                {
                    str.AppendLine().AppendLine();
                    str.Append("------------------------------ Inner Exception ------------------------------");
                    str.AppendLine().AppendLine();
                    Exception iEx2 = iEx.InnerException;
                    str.Append(iEx2.Message).Append("\r\n\r\n").Append(iEx2.StackTrace);
                }
            }
            str.AppendLine();
            str.Append(extendedMessage);
            tbError.Text = str.ToString();
            // Logging happens here in the constructor, so the report is written even if the dialog
            // is never shown.
            LogError(str.ToString());
        }

        private void bOk_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void bDetails_Click(object sender, EventArgs e)
        {
            // A form's Size is held within MinimumSize and MaximumSize, so both are cleared before
            // resizing and then pinned to the new size, which keeps the user from resizing the
            // dialog in either state.
            if (bDetails.Text.Equals(DETAIL_IN))
            {
                MaximumSize = new System.Drawing.Size(0, 0);
                MinimumSize = new System.Drawing.Size(0, 0);
                Size = new System.Drawing.Size(600, 420);
                MaximumSize = new System.Drawing.Size(600, 420);
                MinimumSize = new System.Drawing.Size(600, 420);
                bDetails.Text = DETAIL_OUT;
            }
            else
            {
                MaximumSize = new System.Drawing.Size(0, 0);
                MinimumSize = new System.Drawing.Size(0, 0);
                Size = new System.Drawing.Size(600, 140);
                MaximumSize = new System.Drawing.Size(600, 140);
                MinimumSize = new System.Drawing.Size(600, 140);
                bDetails.Text = DETAIL_IN;
            }
        }

        private static void LogError(string message)
        {
            LogError(message, 0);
        }

        /// <summary>
        /// Appends a framed, timestamped entry to a log file in the executable's directory. Any
        /// failure, such as the file being held by another writer, waits 1 ms and calls this method
        /// again with retry increased, so a message gets at most 101 attempts before it is dropped
        /// without notice.
        /// </summary>
        public static void LogError(string message, int retry)
        {
            try
            {
                FileInfo fi = new FileInfo(Application.ExecutablePath);
                using (StreamWriter sw = new StreamWriter(Path.Combine(fi.Directory.FullName, "valdeVanMiniArchiver.error.log"), true))
                {
                    sw.WriteLine("------------------------ {0} ------------------------", DateTime.Now.ToString());
                    sw.WriteLine(message);
                    sw.WriteLine("---------------------------------------------------------------------");
                }
            }
            catch
            {
                Thread.Sleep(1); // let other's using the logfile finish
                if (retry < 100)
                    LogError(message, retry + 1);
            }
        }
    }
}
