/*
 * Turns strings into Base64 DES ciphertext and back; AppConfig uses it to store the gateway
 * password in conf.ini. Both methods take the first eight characters of the key as UTF-8 bytes and
 * use the same fixed IV, so text encrypted under one key decrypts only under that key. Decryption
 * returns an empty string instead of throwing for empty or unreadable input.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace APIMid.Utils
{
    class Encrypt
    {
        //密码默认值
        private const string DEFAULT_KEY = "CHANGEME";

        //密钥向量，不能更改
        private static Byte[] IV = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };

        public static string EncryptDES(string encryptString, string encryptKey = DEFAULT_KEY)
        {
            // The key must have at least eight characters, or Substring throws, and any beyond
            // eight are ignored. DES needs exactly eight bytes, so characters that encode to
            // several UTF-8 bytes make CreateEncryptor throw.
            byte[] rgbKey = Encoding.UTF8.GetBytes(encryptKey.Substring(0, 8));
            byte[] rgbIV = IV;
            byte[] inputByteArray = Encoding.UTF8.GetBytes(encryptString);
            using (DESCryptoServiceProvider dCSP = new DESCryptoServiceProvider())
            {
                using (MemoryStream mStream = new MemoryStream())
                {
                    using (CryptoStream cStream = new CryptoStream(mStream, dCSP.CreateEncryptor(rgbKey, rgbIV), CryptoStreamMode.Write))
                    {
                        cStream.Write(inputByteArray, 0, inputByteArray.Length);
                        // Flushing writes the padded final block before the buffer is read. Output
                        // is a whole number of 8-byte blocks, so a 5-byte input yields 8 bytes, or
                        // 12 Base64 characters.
                        cStream.FlushFinalBlock();
                        return Convert.ToBase64String(mStream.ToArray());
                    }
                }
            }
        }

        /// <summary>
        /// DES解密字符串
        /// </summary>
        /// <param name="decryptString">待解密的字符串</param>
        /// <param name="decryptKey">解密密钥,要求为8位,和加密密钥相同</param>
        /// <returns>解密成功返回解密后的字符串，失败返回空</returns>
        public static string DecryptDES(string decryptString, string decryptKey = DEFAULT_KEY)
        {
            // Null or empty input returns an empty string without touching the key. A key shorter
            // than eight characters throws outside the try.
            if (string.IsNullOrEmpty(decryptString)) return "";
            byte[] rgbKey = Encoding.UTF8.GetBytes(decryptKey.Substring(0, 8));
            byte[] rgbIV = IV;
            try
            {
                // Text that is not Base64, or ciphertext whose padding fails to check, throws
                // inside the try and comes back as an empty string. Callers therefore cannot tell
                // a failure from an empty secret.
                byte[] inputByteArray = Convert.FromBase64String(decryptString);
                using (DESCryptoServiceProvider DCSP = new DESCryptoServiceProvider())
                {
                    using (MemoryStream mStream = new MemoryStream())
                    {
                        using (CryptoStream cStream = new CryptoStream(mStream, DCSP.CreateDecryptor(rgbKey, rgbIV), CryptoStreamMode.Write))
                        {
                            cStream.Write(inputByteArray, 0, inputByteArray.Length);
                            cStream.FlushFinalBlock();
                            return Encoding.UTF8.GetString(mStream.ToArray());
                        }
                    }
                }
            }
            catch
            {
                return "";
            }
        }
    }
}
