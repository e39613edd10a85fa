/*
 * Drives the program's windows: the configuration form is filled in directly, while install, batch
 * without a path, and help start the built program and are steered by typed keys. Tests that
 * change shared state put it back in finally blocks, restoring the fixture's configuration or
 * deleting the registry keys install writes.
 */
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

namespace iMiniArchiver.Tests
{
    [Collection("Program")]
    public class WindowsTests
    {
        private readonly ProgramFixture _fixture;

        public WindowsTests(ProgramFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void ConfigFormStoresTheSettingsOnOkOnly()
        {
            // The form saves to the same configuration the other tests use, so the finally block
            // writes the fixture's settings back.
            try
            {
                using (ConfigForm form = new ConfigForm())
                {
                    form.Show();
                    form.Controls["tbSecondaryHost"].Text = "http://127.0.0.1:9/";
                    form.Controls["tbUserName"].Text = "operator";
                    form.Controls["tbDefaultPassword"].Text = "New-Pass1";
                    ((NumericUpDown)form.Controls["nudRetentionDays"]).Value = 7;
                    ((Button)form.Controls["bOk"]).PerformClick();
                }
                // A second form changes the user name and is cancelled, so that value must not
                // reach the stored settings.
                using (ConfigForm form = new ConfigForm())
                {
                    form.Show();
                    form.Controls["tbUserName"].Text = "dropped";
                    ((Button)form.Controls["bCancel"]).PerformClick();
                }

                // A new holder reads what was stored instead of the values held in memory.
                ConfigurationHolder read = new ConfigurationHolder();
                // Host and Password were not touched in the form, so they keep the values the
                // fixture configured.
                Assert.Equal(_fixture.Host, read.Host);
                Assert.Equal("http://127.0.0.1:9/", read.SecondaryHost);
                Assert.Equal("operator", read.UserName);
                Assert.Equal("secret", read.Password);
                Assert.Equal("New-Pass1", read.DefaultPassword);
                Assert.Equal(7, read.RetentionDays);
            }
            finally
            {
                ProgramFixture.Configure(_fixture.Host);
            }
        }

        [Fact]
        public void InstallRegistersOnlyWhenTheLicenceIsAccepted()
        {
            string folder = _fixture.NewFolder();
            string shortcut = Path.Combine(folder, "valdeVan Mini Archiver.lnk");
            // Passing false skips the error when the key is absent, so both runs start without the
            // registrations.
            Registry.ClassesRoot.DeleteSubKeyTree(".valdeVan", false);
            Registry.ClassesRoot.DeleteSubKeyTree("valdeVan.MiniArchiver", false);

            // The shortcut is expected in the working directory the program is started in.
            var declined = ProgramFixture.Start(folder, "-i");
            ProgramFixture.Keys("License", "space"); // "Not Accept" has the focus
            Assert.Equal(0, ProgramFixture.Exit(declined));
            Assert.Null(Registry.ClassesRoot.OpenSubKey(".valdeVan"));
            Assert.False(File.Exists(shortcut));

            var accepted = ProgramFixture.Start(folder, "-i");
            // Tab moves focus from the refusing button to the accepting one.
            ProgramFixture.Keys("License", "Tab", "space");
            try
            {
                ProgramFixture.WaitForWindow("valdeVan Mini Archiver - Configuration"); // installed by then
                // The configuration window waits for input, so the program is ended by force once
                // it appears.
                accepted.Kill();
                string program = Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "iMiniArchiver.exe");
                Assert.Equal("valdeVan.MiniArchiver", Registry.ClassesRoot.OpenSubKey(".valdeVan").GetValue(""));
                // The open command passes the clicked link to the program as its one quoted
                // argument.
                Assert.Equal("\"" + program + "\" \"%1\"", Registry.ClassesRoot.OpenSubKey(@"valdeVan.MiniArchiver\Shell\open\Command").GetValue(""));
                Assert.Equal(program, InstallHelper.GetShortCutTarget(shortcut));
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree(".valdeVan", false);
                Registry.ClassesRoot.DeleteSubKeyTree("valdeVan.MiniArchiver", false);
            }
        }

        [Fact]
        public void SwitchesWithoutAPathOpenTheConfiguration()
        {
            // Batch mode without -f or a path must still open the configuration window instead of
            // ending.
            var program = ProgramFixture.Start(_fixture.Work, "-b");
            ProgramFixture.WaitForWindow("valdeVan Mini Archiver - Configuration");
            program.Kill();
        }

        [Fact]
        public void HelpListsTheSwitchesAndEndsWhenClosed()
        {
            using (HelpForm form = new HelpForm())
            {
                // The help text must name every switch the program takes, the '/' form included.
                string help = form.Controls["tbHelp"].Text;
                foreach (string option in new string[] { "-i", "-h", "-b", "-t:<comment>", "-e", "-c", "-d", "-f", "-l:<file>", "'/'" })
                    Assert.Contains(option, help);
            }

            var program = ProgramFixture.Start(_fixture.Work, "-h");
            // Escape closes the help window, and the program must then end with code 0.
            ProgramFixture.Keys("valdeVan Mini Archiver - Help", "Escape");
            Assert.Equal(0, ProgramFixture.Exit(program));
        }
    }
}
