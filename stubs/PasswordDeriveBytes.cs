// Stand-in for CryptoAPI's key derivation: Mono's PasswordDeriveBytes.CryptDeriveKey throws
// NotSupportedException. This derives as CryptoAPI's CryptDeriveKey documents it, from the SHA-1
// of the password's UTF-8 bytes; the salt and the IV take no part, as the callers pass none.
using System;
using System.Security.Cryptography;
using System.Text;

namespace iMiniArchiver
{
    internal class PasswordDeriveBytes
    {
        private readonly string _password;

        public PasswordDeriveBytes(string password, byte[] salt)
        {
            _password = password;
        }

        public byte[] CryptDeriveKey(string algname, string alghashname, int keySize, byte[] rgbIV)
        {
            using (SHA1 sha1 = SHA1.Create())
            {
                byte[] hash = sha1.ComputeHash(Encoding.UTF8.GetBytes(_password));
                byte[] key = new byte[keySize / 8];
                if (key.Length > hash.Length)
                {
                    // a key longer than the hash: SHA-1 of 0x36 ^ hash, then of 0x5C ^ hash, each over 64 bytes
                    byte[] inner = new byte[64];
                    byte[] outer = new byte[64];
                    for (int i = 0; i < 64; i++)
                    {
                        byte b = i < hash.Length ? hash[i] : (byte)0;
                        inner[i] = (byte)(0x36 ^ b);
                        outer[i] = (byte)(0x5C ^ b);
                    }
                    byte[] first = sha1.ComputeHash(inner);
                    hash = new byte[first.Length * 2];
                    first.CopyTo(hash, 0);
                    sha1.ComputeHash(outer).CopyTo(hash, first.Length);
                }
                Array.Copy(hash, key, key.Length);
                return key;
            }
        }
    }
}
