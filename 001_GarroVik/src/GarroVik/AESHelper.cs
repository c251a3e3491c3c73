/*
 * Encrypts and decrypts strings with Rijndael in CBC mode, producing and accepting Base64 text.
 * The key and IV strings given to the constructor are kept as text and turned into ASCII bytes on
 * every call. Because of that, one instance can serve both directions. Each method resets Key, IV
 * and Mode on the shared algorithm object before creating its transform.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Security.Cryptography;
namespace GarroVik
{
    public class AESHelper
    {
        private SymmetricAlgorithm mobjCryptoService;
        string Key = string.Empty;
        string ivStr = string.Empty;

        public AESHelper(string strKey, string strIv)
        {
            // RijndaelManaged starts with a 128-bit block, so the IV bytes must be 16 long and the
            // key bytes 16, 24 or 32 long; any other length makes the Key or IV assignment throw
            // CryptographicException.
            this.mobjCryptoService = new RijndaelManaged();
            this.Key = strKey;
            this.ivStr = strIv;
        }

        /// <summary>
        /// 获取密钥
        /// </summary>
        private byte[] GetLegalKey()
        {
            // ASCII gives one byte per character, so a 16-character key string yields a 128-bit
            // key.
            return System.Text.ASCIIEncoding.ASCII.GetBytes(this.Key);
        }
        /// <summary>
        /// 获取向量
        /// </summary>
        private byte[] GetLegalIV()
        {
            return System.Text.ASCIIEncoding.ASCII.GetBytes(ivStr);
        }

        /// <summary>
        /// 加密
        /// </summary>
        public string Encrypto(string Source)
        {
            byte[] bIn = Encoding.UTF8.GetBytes(Source);
            MemoryStream mStream = new MemoryStream();
            mobjCryptoService.Key = GetLegalKey();
            mobjCryptoService.IV = GetLegalIV();

            mobjCryptoService.Mode = CipherMode.CBC;

            ICryptoTransform ct = mobjCryptoService.CreateEncryptor();

            CryptoStream cs = new CryptoStream(mStream, ct, CryptoStreamMode.Write);
            cs.Write(bIn, 0, bIn.Length);
            // FlushFinalBlock writes the last padded block; without it the tail of the ciphertext
            // would be missing. ToArray still returns the bytes after the MemoryStream is closed.
            cs.FlushFinalBlock();
            mStream.Close();

            byte[] bOut = mStream.ToArray();

            return Convert.ToBase64String(bOut);
        }

        /// <summary>
        /// 解密
        /// </summary>
        public string Decrypto(string Source)
        {
            // Input must be the Base64 text that Encrypto produced with the same key and IV; bad
            // Base64 throws FormatException here, and a wrong key or IV usually fails the padding
            // check while reading.
            byte[] bTemp = Convert.FromBase64String(Source);
            MemoryStream mSteam = new MemoryStream(bTemp, 0, bTemp.Length);


            mobjCryptoService.Key = GetLegalKey();
            mobjCryptoService.IV = GetLegalIV();
            mobjCryptoService.Mode = CipherMode.CBC;

            ICryptoTransform ct = mobjCryptoService.CreateDecryptor();

            CryptoStream cs = new CryptoStream(mSteam, ct, CryptoStreamMode.Read);

            // StreamReader decodes the plaintext bytes as UTF-8 by default, which matches the
            // UTF-8 encoding used in Encrypto.
            StreamReader read = new StreamReader(cs);

            return read.ReadToEnd();
        }
    }
}
