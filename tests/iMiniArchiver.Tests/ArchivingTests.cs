using System;
using System.IO;
using iMiniArchiver.DirectoryArchiving;
using Xunit;

namespace iMiniArchiver.Tests
{
    /// <summary>
    /// Tests in the "Program" collection run one at a time on a shared ProgramFixture, because some
    /// of them rewrite the shared configuration.
    /// </summary>
    [Collection("Program")]
    public class ArchivingTests
    {
        private readonly ProgramFixture _fixture;

        public ArchivingTests(ProgramFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void BatchSaveOfAFileWritesTheNextVersionsLink()
        {
            string file = _fixture.NewFile("report.txt", "first version");

            Assert.Equal(0, ProgramFixture.Run("-b", file));
            // Link names are the file name, a five-digit version from 00001, and ".valdeVan".
            string link = file + ".00001.valdeVan";
            // The hash is in the link's public part, readable without the password.
            Assert.Equal(Archiver.GetHashAsHexString(file), EncryptionHelper.XMLGetPublicValue(link, "/valdeVanLink/public/FileHash"));
            string cscId = EncryptionHelper.Instance.XMLGetValue(link).CscId;
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(_fixture.Storage, cscId)));
            string meta = File.ReadAllText(Path.Combine(_fixture.Storage, cscId + ".meta"));
            Assert.EndsWith("</valdeVanLink>", meta, StringComparison.Ordinal); // no unused bytes after it
            Assert.Contains("<FileName>report.txt</FileName>", meta);

            File.AppendAllText(file, ", changed");
            Assert.Equal(0, ProgramFixture.Run("-b", file));
            // Changed content gets the next version, 00002, beside the first link.
            Assert.True(File.Exists(file + ".00002.valdeVan"));
        }

        [Fact]
        public void BatchSaveOfAFolderWritesALinkForEachFile()
        {
            string folder = _fixture.NewFolder();
            File.WriteAllText(Path.Combine(folder, "a.txt"), "a");
            File.WriteAllText(Path.Combine(folder, "b.txt"), "b");
            // A .valdeVan file without a name and version part must not stop the folder save,
            // which still ends with 0.
            File.WriteAllText(Path.Combine(folder, "b.valdeVan"), "too short a name for a link");

            Assert.Equal(0, ProgramFixture.Run("-b", folder));
            Assert.True(File.Exists(Path.Combine(folder, "a.txt.00001.valdeVan")));
            Assert.True(File.Exists(Path.Combine(folder, "b.txt.00001.valdeVan")));
        }

        [Fact]
        public void BatchSaveWithoutServerWritesTheLogAndEndsWithAnError()
        {
            string file = _fixture.NewFile("unsaved.txt", "no server");
            string log = Path.Combine(Path.GetDirectoryName(file), "result.log");
            // Nothing listens on a free port, so the save fails; the finally puts the fixture's
            // host back for the other tests.
            ProgramFixture.Configure("http://127.0.0.1:" + ProgramFixture.FreePort() + "/");
            try
            {
                // 255 is the batch exit code on failure; the message goes to the -l log.
                Assert.Equal(255, ProgramFixture.Run("-b", "-l:" + log, file));
            }
            finally
            {
                ProgramFixture.Configure(_fixture.Host);
            }
            Assert.Matches("<ErrorMessage>.+</ErrorMessage>", File.ReadAllText(log));
            Assert.False(File.Exists(file + ".00001.valdeVan"));
        }

        [Fact]
        public void ListingTellsNewUnchangedChangedAndGoneFiles()
        {
            string same = _fixture.NewFile("same.txt", "same");
            string changed = _fixture.NewFile("changed.txt", "before");
            string gone = _fixture.NewFile("gone.txt", "gone");
            string sameLink = ProgramFixture.Save(same, 3);
            string changedLink = ProgramFixture.Save(changed, 1);
            string goneLink = ProgramFixture.Save(gone, 1);
            File.WriteAllText(changed, "after");
            File.Delete(gone);

            ListingFileInfo listing = new ListingFileInfo(new FileInfo(same), false);
            // "00000": no link added yet.
            Assert.Equal("00000", listing.GetStatusString());
            listing.AddNewLinkFile(sameLink);
            listing.AddNewLinkFile(ProgramFixture.Save(same, 1)); // an older version changes nothing
            // "=" marks content equal to the link; the highest version, 3, wins over the
            // later-added 1.
            Assert.Equal("= 00003", listing.GetStatusString());
            Assert.Equal(3, listing.VersionNumber);

            listing = new ListingFileInfo(new FileInfo(changed), false);
            listing.AddNewLinkFile(changedLink);
            // The changed file gets no "=".
            Assert.Equal("00001", listing.GetStatusString());

            // With true, a deleted file still lists from its link; its size is the 4 bytes of
            // "gone".
            listing = new ListingFileInfo(new FileInfo(gone), true);
            listing.AddNewLinkFile(goneLink);
            Assert.Equal("= 00001", listing.GetStatusString());
            Assert.Equal(Misc.GetSizeString(4), listing.Size);
        }
    }
}
