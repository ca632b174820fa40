/*
 * Hashes UTF-8 text with SHA-256 and returns a lowercase hexadecimal digest.
 */
using System.Security.Cryptography;
using System.Text;

namespace Solralia.Common.Helpers
{
    public class HashHelper
    {
        public static string ComputeSha256Hash(string rawData)
        {
            using (SHA256 sha256 = SHA256.Create())
            {
                byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(rawData));
                var builder = new StringBuilder();
                foreach (byte hashByte in hashBytes)
                {
                    // The "x2" format writes each byte as two lowercase hex digits, giving 64
                    // characters for the 32-byte hash.
                    builder.Append(hashByte.ToString("x2"));
                }

                return builder.ToString();
            }
        }
    }
}
