/*
 * Checks restoring from the program's links against the running server: a saved link is restored
 * by the program in batch mode, removed through Archiver, and opened in InfoForm from a renamed
 * copy and a zipped copy. Each test makes its own file in a fresh folder.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using Xunit;

namespace iMiniArchiver.Tests
{
    [Collection("Program")]
    public class RestoreTests
    {
        private readonly ProgramFixture _fixture;

        public RestoreTests(ProgramFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void BatchRestoreWritesTheBytesBackWithTheLinksTimes()
        {
            string file = _fixture.NewFile("restore.txt", "keep me");
            // Fixed past times make the checks below meaningful, since a restore that only wrote
            // the bytes would leave the current time on the file.
            File.SetLastWriteTime(file, new DateTime(2020, 1, 2, 3, 4, 5));
            File.SetLastAccessTime(file, new DateTime(2021, 6, 7, 8, 9, 10));
            string link = ProgramFixture.Save(file, 1);
            // The metadata is read before the file goes, so its recorded times can be compared
            // afterwards.
            ArchiveFileInfo info = EncryptionHelper.Instance.XMLGetValue(link);
            File.Delete(file);

            // Run works in the temp folder, yet the file must come back at its own path, taken
            // from the link.
            Assert.Equal(0, ProgramFixture.Run("-b", "-f", link));
            Assert.Equal(info.LastModifiedTime, File.GetLastWriteTime(file));
            Assert.Equal(info.LastAccessTime, File.GetLastAccessTime(file));
            Assert.Equal("keep me", File.ReadAllText(file));
        }

        [Fact]
        public void DeleteRemovesTheCscAndTheLink()
        {
            string link = ProgramFixture.Save(_fixture.NewFile("delete.txt", "delete me"), 1);
            // The id is read first because DoDelete removes the link file.
            string cscId = EncryptionHelper.Instance.XMLGetValue(link).CscId;

            Archiver archiver = new Archiver();
            archiver.FileName = link;
            archiver.CscID = cscId;
            archiver.Password = ProgramFixture.DefaultPassword;
            archiver.DoDelete();

            Assert.False(File.Exists(link));
            string secret = Archiver.GetHashAsHexString(Encoding.Unicode.GetBytes(ProgramFixture.DefaultPassword));
            // Reading the CSC with the password's hash must now fail, showing the delete reached
            // the server too.
            Assert.Throws<SoapException>(() => Archiver.NewWormRaid(true).ReadCsc(cscId, secret, new string[1], new int[1], 1));
        }

        [Fact]
        public void InfoFormShowsTheValuesOfAValCopyAndOfAZippedOne()
        {
            string link = ProgramFixture.Save(_fixture.NewFile("shown.txt", "shown"), 1);
            string copy = link + ".val";
            string zipped = link + ".zip.val";
            File.Copy(link, copy);
            using (ZipArchive zip = ZipFile.Open(zipped, ZipArchiveMode.Create))
                zip.CreateEntryFromFile(link, Path.GetFileName(link));

            foreach (string val in new string[] { copy, zipped })
            {
                // Each copy must yield a separate temp file whose form rows show the name and
                // folder stored in the link, not the temp file's location.
                string temp = Misc.CheckCopyTempFile(new FileInfo(val));
                Assert.NotEqual(val, temp);
                using (InfoForm form = new InfoForm())
                {
                    form.SetFileName(temp);
                    ListView info = (ListView)form.Controls["lvInfo"];
                    Assert.Equal("shown.txt", info.Items[0].SubItems[1].Text);
                    Assert.Equal(Path.GetDirectoryName(link), info.Items[1].SubItems[1].Text);
                }
                File.Delete(temp);
            }
        }
    }
}
