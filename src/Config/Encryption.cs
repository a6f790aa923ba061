using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace DrateVex.Config
{
    /// <summary>
    /// Reversible encryption of the password values kept in the INI files (AES, a random IV in
    /// front of the cipher text, Base64).
    /// </summary>
    public static class Encryption
    {
        static readonly byte[] Key = new SHA256Managed().ComputeHash(Encoding.UTF8.GetBytes("DrateVex.Config.Encryption"));

        public static string Encrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            using (var aes = Aes.Create())
            using (var ms = new MemoryStream())
            {
                aes.Key = Key;
                ms.Write(aes.IV, 0, aes.IV.Length);
                using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                {
                    var data = Encoding.UTF8.GetBytes(text);
                    cs.Write(data, 0, data.Length);
                }
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public static string Decrypt(string text)
        {
            if (string.IsNullOrEmpty(text))
                return text;
            var data = Convert.FromBase64String(text);
            using (var aes = Aes.Create())
            {
                aes.Key = Key;
                var iv = new byte[aes.IV.Length];
                Array.Copy(data, iv, iv.Length);
                aes.IV = iv;
                using (var dec = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(dec.TransformFinalBlock(data, iv.Length, data.Length - iv.Length));
            }
        }
    }
}
