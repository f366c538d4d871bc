/*
 * Encrypts and decrypts strings with AES, turning UTF-8 text into Base64 cipher text and back.
 * Both directions build their cipher through CreateAes, so the key and IV come only from the key
 * string, and JMin restores JMout's text only when given the same key.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace CysabexStudioClass
{
    /// <summary>
    /// 字符串加密与解密，密钥相同时可还原
    /// </summary>
    public class CysabexJM
    {
        /// <summary>
        /// 加密
        /// </summary>
        public static string JMout(string text, string key)
        {
            using (Aes aes = CreateAes(key))
            using (ICryptoTransform ct = aes.CreateEncryptor())
            {
                byte[] data = Encoding.UTF8.GetBytes(text);
                return Convert.ToBase64String(ct.TransformFinalBlock(data, 0, data.Length));
            }
        }

        /// <summary>
        /// 解密
        /// </summary>
        public static string JMin(string text, string key)
        {
            using (Aes aes = CreateAes(key))
            using (ICryptoTransform ct = aes.CreateDecryptor())
            {
                byte[] data = Convert.FromBase64String(text);
                // With a different key the padding check usually fails and TransformFinalBlock
                // throws CryptographicException; if it does not, the result is other text.
                return Encoding.UTF8.GetString(ct.TransformFinalBlock(data, 0, data.Length));
            }
        }

        private static Aes CreateAes(string key)
        {
            byte[] keyBytes = Encoding.UTF8.GetBytes(key);
            Aes aes = Aes.Create();
            // SHA-256 always yields 32 bytes whatever the key length, so the cipher always runs as
            // AES-256.
            aes.Key = SHA256.Create().ComputeHash(keyBytes);
            // MD5 yields 16 bytes, the AES block size, and the IV is fixed for each key, so the
            // same text and key always give the same output.
            aes.IV = MD5.Create().ComputeHash(keyBytes);
            return aes;
        }
    }
}
