using System;
using System.Security.Cryptography;
using System.Text;

namespace cyviDor.Util
{
    /// <summary>
    /// Cifra y descifra textos con AES (clave derivada de la contraseña); el cifrado va en base64.
    /// </summary>
    public class EncryptDecryptQueryString
    {
        public static readonly string _KEY = Environment.GetEnvironmentVariable("CYVIDOR_QUERY_KEY") ?? "cyviDor!2022#key";

        private static readonly byte[] SALT = Encoding.UTF8.GetBytes("cyviDor.salt");

        public string Encrypt(string text, string key)
        {
            if (text == null)
                return null;
            using (Aes aes = CreateAes(key))
            using (ICryptoTransform encryptor = aes.CreateEncryptor())
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(encryptor.TransformFinalBlock(plain, 0, plain.Length));
            }
        }

        public string Decrypt(string text, string key)
        {
            if (text == null)
                return null;
            using (Aes aes = CreateAes(key))
            using (ICryptoTransform decryptor = aes.CreateDecryptor())
            {
                byte[] cipher = Convert.FromBase64String(text);
                return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }

        private static Aes CreateAes(string key)
        {
            byte[] bytes = Rfc2898DeriveBytes.Pbkdf2(key, SALT, 10000, HashAlgorithmName.SHA256, 48);
            Aes aes = Aes.Create();
            aes.Key = bytes[..32];
            aes.IV = bytes[32..];
            return aes;
        }
    }
}
