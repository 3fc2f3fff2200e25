using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DaldaNor.Helpers
{
    /// <summary>
    /// A user's Hash holds "password;rights" enciphered with AES. Rights is a bit field: bit 2
    /// marks an administrator.
    /// </summary>
    public static class MyEncryption
    {
        public const int ADMIN_RIGHT = 2;
        static readonly byte[] Salt = Encoding.UTF8.GetBytes("DaldaNor.Usager");
        const string PassPhrase = "DaldaNor.Usager.Hash";

        static Aes CreateAes()
        {
            Aes aes = Aes.Create();
            aes.Key = Rfc2898DeriveBytes.Pbkdf2(PassPhrase, Salt, 10000, HashAlgorithmName.SHA256, 32);
            return aes;
        }

        /// <summary>
        /// Builds the Hash of a password and its rights. A fresh IV leads the cipher text, so the
        /// same password gives a different Hash each time.
        /// </summary>
        public static string EncryptHash(string password, int rights)
        {
            using (Aes aes = CreateAes())
            {
                aes.GenerateIV();
                byte[] plain = Encoding.UTF8.GetBytes(password + ";" + rights.ToString());
                byte[] cipher = aes.EncryptCbc(plain, aes.IV);
                byte[] result = new byte[aes.IV.Length + cipher.Length];
                aes.IV.CopyTo(result, 0);
                cipher.CopyTo(result, aes.IV.Length);
                return Convert.ToBase64String(result);
            }
        }

        /// <summary>
        /// Gives back "password;rights". An empty or damaged Hash gives ";0", which matches no
        /// password typed.
        /// </summary>
        public static string DecryptHash(string hash)
        {
            try
            {
                byte[] data = Convert.FromBase64String(hash);
                using (Aes aes = CreateAes())
                {
                    byte[] iv = new byte[16];
                    Array.Copy(data, iv, 16);
                    byte[] plain = aes.DecryptCbc(new ReadOnlySpan<byte>(data, 16, data.Length - 16), iv);
                    return Encoding.UTF8.GetString(plain);
                }
            }
            catch (Exception)
            {
                return ";0";
            }
        }

        public static bool IsAdmin(string hash)
        {
            string[] parts = DecryptHash(hash).Split(';');
            int rights;
            return parts.Length > 1 && int.TryParse(parts[1], out rights) && (rights & ADMIN_RIGHT) == ADMIN_RIGHT;
        }
    }
}
