using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace DrateVex.Utility
{
    public static class Hash
    {
        /// <summary>
        /// The SHA-256 of the UTF-8 text, as lower-case hex.
        /// </summary>
        public static string Calculate(string text)
        {
            using (var sha = SHA256.Create())
                return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(text ?? "")).Select(b => b.ToString("x2")));
        }
    }
}
