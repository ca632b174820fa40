/*
 * Static AES helpers turn a string into Base64 ciphertext and back. Encrypt and Decrypt use the
 * same fixed key and IV, CBC mode and PKCS7 padding, so Decrypt reads back exactly what Encrypt
 * wrote. The file helpers read a whole file as text and write the transformed text to another
 * path. IsEncrypted is a rough check based only on Base64 decoding.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace MineDor.Services
{
    public class EncryptionService
    {
        // Hardcoded encryption keys for limited security (obfuscation level)
        private static readonly byte[] Key = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00,
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };
        
        /// <summary>
        /// Encrypt and Decrypt both assign Key and IV, so changing either leaves every string
        /// already produced by Encrypt, including saved settings files, unreadable by Decrypt.
        /// </summary>
        private static readonly byte[] IV = new byte[]
        {
            0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00
        };

        /// <summary>
        /// Encrypts a string using AES encryption with basic obfuscation
        /// </summary>
        public static string Encrypt(string plainText)
        {
            // Null or empty input returns an empty string, not ciphertext, so an empty value
            // round-trips as empty.
            if (string.IsNullOrEmpty(plainText))
                return string.Empty;

            try
            {
                using var aes = Aes.Create();
                aes.Key = Key;
                aes.IV = IV;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                using var encryptor = aes.CreateEncryptor();
                using var msEncrypt = new MemoryStream();
                using var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write);
                using var swEncrypt = new StreamWriter(csEncrypt);

                swEncrypt.Write(plainText);
                // Closing the writer flushes it and closes the CryptoStream, which writes the
                // final padded block. Reading the MemoryStream before this would miss that block,
                // and ToArray still works on the closed stream.
                swEncrypt.Close();

                var encrypted = msEncrypt.ToArray();
                // The default UTF-8 writer plus PKCS7 rounds up to whole 16-byte blocks: "hello"
                // is 5 bytes, encrypts to 16 and becomes 24 Base64 characters, while exactly 16
                // input bytes encrypt to 32 and become 44 characters.
                return Convert.ToBase64String(encrypted);
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Encryption failed: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Decrypts a string using AES decryption
        /// </summary>
        public static string Decrypt(string cipherText)
        {
            if (string.IsNullOrEmpty(cipherText))
                return string.Empty;

            // Invalid Base64 and padding errors from damaged text both surface as
            // InvalidOperationException, with the original exception as inner exception.
            try
            {
                var encryptedBytes = Convert.FromBase64String(cipherText);

                using var aes = Aes.Create();
                aes.Key = Key;
                aes.IV = IV;
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;

                using var decryptor = aes.CreateDecryptor();
                using var msDecrypt = new MemoryStream(encryptedBytes);
                using var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read);
                using var srDecrypt = new StreamReader(csDecrypt);

                // StreamReader defaults to UTF-8, matching the writer in Encrypt.
                return srDecrypt.ReadToEnd();
            }
            catch (Exception ex)
            {
                throw new InvalidOperationException($"Decryption failed: {ex.Message}", ex);
            }
        }

        /// <summary>
        /// Encrypts a file's content
        /// </summary>
        public static async Task EncryptFileAsync(string inputFilePath, string outputFilePath)
        {
            if (!File.Exists(inputFilePath))
                throw new FileNotFoundException("Input file not found", inputFilePath);

            // The whole file is read as one string; an empty input file produces an empty output
            // file because Encrypt returns an empty string.
            var content = await File.ReadAllTextAsync(inputFilePath);
            var encryptedContent = Encrypt(content);
            await File.WriteAllTextAsync(outputFilePath, encryptedContent);
        }

        /// <summary>
        /// Decrypts a file's content
        /// </summary>
        public static async Task DecryptFileAsync(string inputFilePath, string outputFilePath)
        {
            if (!File.Exists(inputFilePath))
                throw new FileNotFoundException("Input file not found", inputFilePath);

            var encryptedContent = await File.ReadAllTextAsync(inputFilePath);
            var decryptedContent = Decrypt(encryptedContent);
            await File.WriteAllTextAsync(outputFilePath, decryptedContent);
        }

        /// <summary>
        /// Checks if a string appears to be encrypted (basic heuristic)
        /// </summary>
        public static bool IsEncrypted(string text)
        {
            if (string.IsNullOrEmpty(text))
                return false;

            try
            {
                // Try to decode as base64
                var bytes = Convert.FromBase64String(text);
                // Any non-empty string that decodes as Base64 counts, so a plain word such as
                // abcd, which decodes to three bytes, returns true. A whitespace-only string
                // decodes to zero bytes and returns false.
                return bytes.Length > 0;
            }
            catch
            {
                return false;
            }
        }
    }
}
