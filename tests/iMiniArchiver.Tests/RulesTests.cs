/*
 * Covers the rules the archiver enforces: which CSC ids it accepts, how it scores passwords, how
 * its schema validator reports each document, and which links open with which password. Links here
 * are written by hand with EncryptionHelper and a key derived from a password, bypassing
 * Archiver's save, so the loaders are tested on their own. Reading links relies on the default
 * password the fixture puts into the configuration.
 */
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using Xunit;

namespace iMiniArchiver.Tests
{
    [Collection("Program")]
    public class RulesTests
    {
        private readonly ProgramFixture _fixture;

        public RulesTests(ProgramFixture fixture)
        {
            _fixture = fixture;
        }

        [Fact]
        public void CheckCscIdTakesTheServersIdsAndRefusesMalformedOnes()
        {
            // The hash of "secret", the password the fixture stores for the server user, in the
            // same form as the other server calls in these tests.
            string secret = Archiver.GetHashAsHexString(Encoding.Unicode.GetBytes("secret"));
            // A real id from the server is the one value known to be valid, and each line below
            // changes one thing about it.
            string id = Archiver.NewWormRaid(true).CreateCsc(secret, "", "SNSN", new byte[][] { new byte[] { 1, 2, 3 } }, new byte[][] { new byte[0] }, new string[] { "0" }, 1);

            Assert.True(Archiver.CheckCscId(id));
            // The altered copies drop the last character or swap one character at index 4, index
            // 14 or the end, and every one must be refused.
            Assert.False(Archiver.CheckCscId(id.Substring(0, id.Length - 1)));
            Assert.False(Archiver.CheckCscId(id.Substring(0, 4) + "2" + id.Substring(5)));
            Assert.False(Archiver.CheckCscId(id.Substring(0, 14) + "_" + id.Substring(15)));
            Assert.False(Archiver.CheckCscId(id.Substring(0, id.Length - 1) + "g"));
        }

        [Fact]
        public void CheckPasswordSecurityScoresAndCaps()
        {
            // The expected scores pin the scale: length below 6 or a missing digit or special
            // character caps the score at 50, a single kind of character or repeated characters
            // score low, and only a long mix of all kinds reaches 100.
            Assert.Equal(0, Archiver.CheckPasswordSecurity("aB1"));           // too short
            Assert.Equal(25, Archiver.CheckPasswordSecurity("abcdefgh"));     // one kind of character
            Assert.Equal(48, Archiver.CheckPasswordSecurity("abcdEFGH"));     // 20 + 20 + length 8
            Assert.Equal(50, Archiver.CheckPasswordSecurity("abcdefGHIJKL")); // no digit, no special character
            Assert.Equal(50, Archiver.CheckPasswordSecurity("a1!2@"));        // shorter than 6
            Assert.Equal(100, Archiver.CheckPasswordSecurity("aB1!cD2@eF3#gH4$"));
            Assert.Equal(5, Archiver.CheckPasswordSecurity("aaaa1111"));      // repeated characters
        }

        [Fact]
        public void SchemaValidationJudgesEachDocumentOnItsOwn()
        {
            string folder = _fixture.NewFolder();
            string schema = Path.Combine(folder, "link.xsd");
            File.WriteAllText(schema, "<xs:schema xmlns:xs='http://www.w3.org/2001/XMLSchema'><xs:element name='link' type='xs:int'/></xs:schema>");
            string[] docs = { "<link>x</link>", "<link>1</link>", "<link>1" }; // invalid, valid, not well-formed
            for (int i = 0; i < docs.Length; i++)
                File.WriteAllText(Path.Combine(folder, i + ".xml"), docs[i]);
            // One validator serves all three files, so Valid must reflect only the latest call:
            // false after an invalid document, true after a valid one, and false again after one
            // that is not well-formed.
            DocSchemaValidator validator = new DocSchemaValidator();

            // A non-empty return holds the messages; an empty one means the document passed.
            Assert.NotEqual("", validator.ValidateAgainstSchema(Path.Combine(folder, "0.xml"), schema));
            Assert.False(validator.Valid);
            Assert.Equal("", validator.ValidateAgainstSchema(Path.Combine(folder, "1.xml"), schema));
            Assert.True(validator.Valid);
            Assert.NotEqual("", validator.ValidateAgainstSchema(Path.Combine(folder, "2.xml"), schema));
            Assert.False(validator.Valid);
        }

        [Fact]
        public void ALinkWithoutCscIdLoads()
        {
            string file = _fixture.NewFile("no-id.txt", "no CSC id");
            // The link name is built by hand with version 1 in five digits, as Save writes it.
            string link = file + ".00001.valdeVan";
            // The metadata carries no CSC id at all, which the loader in the assertion must
            // accept.
            ArchiveFileInfo info = new ArchiveFileInfo("", "owner", "comment", new FileInfo(file), Archiver.NewWormRaid(true));
            EncryptionHelper.EncryptXmlFileSecureOnly(info.GetXMLMetaInfo(), new PasswordDeriveBytes(ProgramFixture.DefaultPassword, null).CryptDeriveKey("TripleDES", "SHA1", 192, new byte[8]), link);

            // No password is passed, so the link has to open with the configured default one.
            Assert.Equal("no-id.txt", new ArchiveFileInfo(link).Filename);
        }

        /// <summary>
        /// A link keyed with another password than the default one: reading it with the default
        /// password throws CryptographicException (which makes LoadForm ask for the password), and
        /// it opens with its own.
        /// </summary>
        [Fact]
        public void ALinkKeyedWithAnotherPasswordOpensOnlyWithIt()
        {
            string file = _fixture.NewFile("other.txt", "other password");
            string link = file + ".00001.valdeVan";
            ArchiveFileInfo info = new ArchiveFileInfo("20260101000000-20260101-" + new string('a', 128), "owner", "comment", new FileInfo(file), Archiver.NewWormRaid(true));
            byte[] key = new PasswordDeriveBytes("Other-Pass7", null).CryptDeriveKey("TripleDES", "SHA1", 192, new byte[8]);
            byte[] defaultKey = new PasswordDeriveBytes(ProgramFixture.DefaultPassword, null).CryptDeriveKey("TripleDES", "SHA1", 192, new byte[8]);
            // XML encryption pads with ISO 10126, whose check lets about one wrong key in 32 through to
            // a garbled document; such a link is written anew.
            for (int i = 0; ; i++)
            {
                Assert.True(i < 10, "the default password's key opens the link");
                // Each pass encrypts the metadata anew, so a retry can end with padding the wrong
                // key rejects.
                EncryptionHelper.EncryptXmlFileSecureOnly(info.GetXMLMetaInfo(), key, link);
                XmlDocument doc = new XmlDocument();
                try
                {
                    // A CryptographicException means the default key is refused as wanted; an
                    // XmlException means a garbled result, and the link is written again.
                    EncryptionHelper.DecryptXmlFileSecureOnly(new FileInfo(link), ref doc, defaultKey);
                }
                catch (CryptographicException)
                {
                    break;
                }
                catch (XmlException)
                {
                }
            }

            // Without a password the default one is tried and must fail, while the link's own
            // password opens it and is reported back by XMLPassword.
            Assert.Throws<CryptographicException>(() => EncryptionHelper.Instance.XMLGetValue(link));
            Assert.Equal("other.txt", EncryptionHelper.Instance.XMLGetValue(link, "Other-Pass7").Filename);
            Assert.Equal("Other-Pass7", EncryptionHelper.Instance.XMLPassword(link));
        }
    }
}
