/*
 * Edits the settings of the shared ConfigurationHolder in a fixed dialog. The constructor copies
 * every stored value into its control, OK writes them all back and saves them to the registry, and
 * Cancel or Escape closes without touching the holder. Install runs apart from the dialog and
 * makes file-type registration and the Send To shortcut depend on the licence window. The
 * default-password box updates a strength bar on each change.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using iMiniArchiver.Licensing;

namespace iMiniArchiver
{
    /// <summary>
    /// The settings window over ConfigurationHolder; OK stores and saves them, Cancel drops them.
    /// </summary>
    public class ConfigForm : Form
    {
        private Label lHost;
        private Label lSecondaryHost;
        private Label lUserName;
        private Label lPassword;
        private Label lDefaultPassword;
        private Label lRetentionDays;
        private TextBox tbHost;
        private TextBox tbSecondaryHost;
        private TextBox tbUserName;
        private TextBox tbPassword;
        private TextBox tbDefaultPassword;
        private ProgressBar pbPasswordSecurity;
        private NumericUpDown nudRetentionDays;
        private Button bOk;
        private Button bCancel;
        private IContainer components = null;

        public ConfigForm()
        {
            InitializeComponent();
            // TextChanged is wired in InitializeComponent before this line runs, so filling
            // tbDefaultPassword with a non-empty stored password already sets the strength bar
            // when the form opens.
            ConfigurationHolder config = ConfigurationHolder.Instance;
            tbHost.Text = config.Host;
            tbSecondaryHost.Text = config.SecondaryHost;
            tbUserName.Text = config.UserName;
            tbPassword.Text = config.Password;
            tbDefaultPassword.Text = config.DefaultPassword;
            // The box accepts 0 to 36500 days, and a holder that never found its registry key
            // gives 0 here.
            nudRetentionDays.Value = config.RetentionDays;
        }

        /// <summary>
        /// Shows the licence; only when it is accepted registers the ".valdeVan" file type and puts
        /// a shortcut to the program into the Send To folder. Declined, nothing is installed and
        /// the program ends.
        /// </summary>
        public void Install()
        {
            LicenseForm license = new LicenseForm();
            license.LoadFile("License.txt");
            license.ShowDialog();
            if (!license.Accepted)
                Environment.Exit(0);

            string program = Application.ExecutablePath;
            // The command quotes both the program path and %1, which the shell replaces with the
            // opened file, so paths with spaces reach the program as one argument each.
            InstallHelper.CreateFileTypeAssociation(Program.FILE_EXTENSION, "valdeVan.MiniArchiver", null, "valdeVan Mini Archiver link", program, 0, "open", "\"" + program + "\" \"%1\"");
            InstallHelper.CreateShortCut(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.SendTo), "valdeVan Mini Archiver.lnk"));
        }

        private void tbDefaultPassword_TextChanged(object sender, EventArgs e)
        {
            pbPasswordSecurity.Value = Archiver.CheckPasswordSecurity(tbDefaultPassword.Text);
        }

        private void bOk_Click(object sender, EventArgs e)
        {
            ConfigurationHolder config = ConfigurationHolder.Instance;
            config.Host = tbHost.Text;
            config.SecondaryHost = tbSecondaryHost.Text;
            config.UserName = tbUserName.Text;
            config.Password = tbPassword.Text;
            config.DefaultPassword = tbDefaultPassword.Text;
            // DecimalPlaces stays at its default of zero, so the cast keeps a whole day count and
            // loses nothing.
            config.RetentionDays = (int)nudRetentionDays.Value;
            // The properties must be assigned before Save, which writes whatever the holder holds
            // at that moment.
            config.Save();
            this.Close();
        }

        private void bCancel_Click(object sender, EventArgs e)
        {
            // Edits live only in the controls until OK, so closing here leaves the holder and the
            // registry as they were.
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
            this.lHost = new System.Windows.Forms.Label();
            this.lSecondaryHost = new System.Windows.Forms.Label();
            this.lUserName = new System.Windows.Forms.Label();
            this.lPassword = new System.Windows.Forms.Label();
            this.lDefaultPassword = new System.Windows.Forms.Label();
            this.lRetentionDays = new System.Windows.Forms.Label();
            this.tbHost = new System.Windows.Forms.TextBox();
            this.tbSecondaryHost = new System.Windows.Forms.TextBox();
            this.tbUserName = new System.Windows.Forms.TextBox();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.tbDefaultPassword = new System.Windows.Forms.TextBox();
            this.pbPasswordSecurity = new System.Windows.Forms.ProgressBar();
            this.nudRetentionDays = new System.Windows.Forms.NumericUpDown();
            this.bOk = new System.Windows.Forms.Button();
            this.bCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.nudRetentionDays)).BeginInit();
            this.SuspendLayout();
            // 
            // lHost
            // 
            this.lHost.AutoSize = true;
            this.lHost.Location = new System.Drawing.Point(12, 15);
            this.lHost.Name = "lHost";
            this.lHost.Text = "Primary host:";
            // 
            // lSecondaryHost
            // 
            this.lSecondaryHost.AutoSize = true;
            this.lSecondaryHost.Location = new System.Drawing.Point(12, 41);
            this.lSecondaryHost.Name = "lSecondaryHost";
            this.lSecondaryHost.Text = "Secondary host:";
            // 
            // lUserName
            // 
            this.lUserName.AutoSize = true;
            this.lUserName.Location = new System.Drawing.Point(12, 67);
            this.lUserName.Name = "lUserName";
            this.lUserName.Text = "User name:";
            // 
            // lPassword
            // 
            this.lPassword.AutoSize = true;
            this.lPassword.Location = new System.Drawing.Point(12, 93);
            this.lPassword.Name = "lPassword";
            this.lPassword.Text = "Password:";
            // 
            // lDefaultPassword
            // 
            this.lDefaultPassword.AutoSize = true;
            this.lDefaultPassword.Location = new System.Drawing.Point(12, 119);
            this.lDefaultPassword.Name = "lDefaultPassword";
            this.lDefaultPassword.Text = "Default password:";
            // 
            // lRetentionDays
            // 
            this.lRetentionDays.AutoSize = true;
            this.lRetentionDays.Location = new System.Drawing.Point(12, 171);
            this.lRetentionDays.Name = "lRetentionDays";
            this.lRetentionDays.Text = "Retention (days):";
            // 
            // tbHost
            // 
            this.tbHost.Location = new System.Drawing.Point(130, 12);
            this.tbHost.Name = "tbHost";
            this.tbHost.Size = new System.Drawing.Size(290, 20);
            this.tbHost.TabIndex = 0;
            // 
            // tbSecondaryHost
            // 
            this.tbSecondaryHost.Location = new System.Drawing.Point(130, 38);
            this.tbSecondaryHost.Name = "tbSecondaryHost";
            this.tbSecondaryHost.Size = new System.Drawing.Size(290, 20);
            this.tbSecondaryHost.TabIndex = 1;
            // 
            // tbUserName
            // 
            this.tbUserName.Location = new System.Drawing.Point(130, 64);
            this.tbUserName.Name = "tbUserName";
            this.tbUserName.Size = new System.Drawing.Size(290, 20);
            this.tbUserName.TabIndex = 2;
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new System.Drawing.Point(130, 90);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.Size = new System.Drawing.Size(290, 20);
            this.tbPassword.TabIndex = 3;
            this.tbPassword.UseSystemPasswordChar = true;
            // 
            // tbDefaultPassword
            // 
            this.tbDefaultPassword.Location = new System.Drawing.Point(130, 116);
            this.tbDefaultPassword.Name = "tbDefaultPassword";
            this.tbDefaultPassword.Size = new System.Drawing.Size(290, 20);
            this.tbDefaultPassword.TabIndex = 4;
            this.tbDefaultPassword.UseSystemPasswordChar = true;
            this.tbDefaultPassword.TextChanged += new System.EventHandler(this.tbDefaultPassword_TextChanged);
            // 
            // pbPasswordSecurity
            // 
            this.pbPasswordSecurity.Location = new System.Drawing.Point(130, 142);
            this.pbPasswordSecurity.Name = "pbPasswordSecurity";
            this.pbPasswordSecurity.Size = new System.Drawing.Size(290, 10);
            // 
            // nudRetentionDays
            // 
            this.nudRetentionDays.Location = new System.Drawing.Point(130, 168);
            this.nudRetentionDays.Maximum = new decimal(new int[] { 36500, 0, 0, 0 });
            this.nudRetentionDays.Name = "nudRetentionDays";
            this.nudRetentionDays.Size = new System.Drawing.Size(80, 20);
            this.nudRetentionDays.TabIndex = 5;
            // 
            // bOk
            // 
            this.bOk.Location = new System.Drawing.Point(264, 204);
            this.bOk.Name = "bOk";
            this.bOk.Size = new System.Drawing.Size(75, 23);
            this.bOk.TabIndex = 6;
            this.bOk.Text = "OK";
            this.bOk.UseVisualStyleBackColor = true;
            this.bOk.Click += new System.EventHandler(this.bOk_Click);
            // 
            // bCancel
            // 
            this.bCancel.Location = new System.Drawing.Point(345, 204);
            this.bCancel.Name = "bCancel";
            this.bCancel.Size = new System.Drawing.Size(75, 23);
            this.bCancel.TabIndex = 7;
            this.bCancel.Text = "Cancel";
            this.bCancel.UseVisualStyleBackColor = true;
            this.bCancel.Click += new System.EventHandler(this.bCancel_Click);
            // 
            // ConfigForm
            // 
            this.AcceptButton = this.bOk;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.White;
            this.CancelButton = this.bCancel;
            this.ClientSize = new System.Drawing.Size(432, 239);
            this.Controls.Add(this.lHost);
            this.Controls.Add(this.lSecondaryHost);
            this.Controls.Add(this.lUserName);
            this.Controls.Add(this.lPassword);
            this.Controls.Add(this.lDefaultPassword);
            this.Controls.Add(this.lRetentionDays);
            this.Controls.Add(this.tbHost);
            this.Controls.Add(this.tbSecondaryHost);
            this.Controls.Add(this.tbUserName);
            this.Controls.Add(this.tbPassword);
            this.Controls.Add(this.tbDefaultPassword);
            this.Controls.Add(this.pbPasswordSecurity);
            this.Controls.Add(this.nudRetentionDays);
            this.Controls.Add(this.bOk);
            this.Controls.Add(this.bCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "valdeVan Mini Archiver - Configuration";
            ((System.ComponentModel.ISupportInitialize)(this.nudRetentionDays)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion
    }
}
