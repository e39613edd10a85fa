/*
 * Shows a license text from an embedded resource in a read-only box and records whether the user
 * pressed Accept. Closing the form any other way leaves Accepted false.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;
using System.IO;

namespace iMiniArchiver.Licensing
{
    public partial class LicenseForm : Form
    {
        private bool _accepted = false;

        public LicenseForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Tries three resource names in turn: namespace-qualified, then Licensing-prefixed, then
        /// bare. If none exists, the StreamReader constructor throws, the error is shown and
        /// logged, and the box stays empty.
        /// </summary>
        public void LoadFile(string file)
        {
            StreamReader sr = null;
            StringBuilder builder = new StringBuilder();
            try
            {
                System.Reflection.Assembly assembly = System.Reflection.Assembly.GetExecutingAssembly();
                Stream resource = assembly.GetManifestResourceStream("iMiniArchiver.Licensing." + file);
                if (resource == null)
                    resource = assembly.GetManifestResourceStream("Licensing." + file);
                if (resource == null)
                    resource = assembly.GetManifestResourceStream(file);
                sr = new StreamReader(resource);
                while (!sr.EndOfStream)
                {
                    // Reading line by line and appending Environment.NewLine normalizes the line
                    // endings for the multiline TextBox.
                    builder.Append(sr.ReadLine()).AppendLine();
                }
                textBox1.Text = builder.ToString();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error accessing resources!");
                ConnectionError.LogError(ex.Message, 0);
            }
            finally
            {
                if (sr != null) sr.Close();
            }
        }

        private void bNotAccept_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void bAccept_Click(object sender, EventArgs e)
        {
            // This is the only place that sets the flag, and it does so before closing so Accepted
            // is true once the form is closed.
            this._accepted = true;
            this.Close();
        }

        /// <summary>
        /// Returns true, if the License was accepted by the user.
        /// </summary>
        public bool Accepted
        {
            get
            {
                return _accepted;
            }
        }

    }
}
