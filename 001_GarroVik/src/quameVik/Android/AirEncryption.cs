/*
 * Keeps this machine's RSA key pair, loaded from AirConfig or generated and saved there on first
 * use, and performs hybrid encryption with it. EncryptData encrypts content with a random per-call
 * key through AESHelper, encrypts that key with the recipient's RSA public key, and packs both
 * with length headers. DecrpytData unpacks the same layout and recovers the key with the stored
 * private key. GetInstance returns one shared instance.
 */
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using quameVik.CoreFoundation;
using GarroVik;

namespace quameVik.Android
{
    public class AirEncryption
    {
        private static AirEncryption mInstance = null;
        private static object locker = new object();

        public string PublicKey
        {
            get { return mPublicKey; }
        }

        public string PublicKeyMd5
        {
            get { return mPublicKeyMd5; }
        }

        private string mPrivateKey = string.Empty;
        private string mPublicKey = string.Empty;
        private string mPublicKeyMd5 = string.Empty;
        private bool mIsUpdateKey = false;

        private AirEncryption()
        {
            mPrivateKey = AirConfig.GetInstance().PrivateKey;
            mPublicKey = AirConfig.GetInstance().PublicKey;

            // If either key is missing, a new private key is generated and the public key is
            // derived from it, so the pair always matches, and both are written back to config.
            if (mPublicKey.Length == 0 || mPrivateKey.Length == 0)
            {
                mPrivateKey = RSAEncryption.GenerateRSAKeys();
                AirConfig.GetInstance().PrivateKey = mPrivateKey;
                mPublicKey = RSAEncryption.GetRSAPublicKey(mPrivateKey);
                AirConfig.GetInstance().PublicKey = mPublicKey;
                mIsUpdateKey = true;
            }

            // The hash is computed after any regeneration, so PublicKeyMd5 always describes the
            // current public key.
            mPublicKeyMd5 = quameVik.CoreFoundation.Common.GetHashString(mPublicKey);
            
        }

        /// <summary>
        /// Double-checked locking: the lock is taken only while no instance exists yet.
        /// </summary>
        public static AirEncryption GetInstance()
        {
            if (mInstance == null)
            {
                lock (locker)
                {
                    if (mInstance == null)
                    {
                        mInstance = new AirEncryption();
                    }
                }
            }

            return mInstance;
        }

        public string EncryptData(string content, string publicKeyXml)
        {
            string strResult = string.Empty;
            try
            {
                // 生成随机数key
                byte[] arrKeyBytes = new byte[8];
                using (RandomNumberGenerator rng = RandomNumberGenerator.Create())
                {
                    rng.GetBytes(arrKeyBytes);
                }

                // Eight random bytes become 16 lowercase hex characters. For example, the bytes AB
                // 01 become "ab01". This text is the per-call key, and it is also what gets
                // RSA-encrypted.
                string strTime = BitConverter.ToString(arrKeyBytes).Replace("-", string.Empty).ToLower();
                
                // 加密
                AESHelper aes = new AESHelper(strTime, "0102030405060708");

                // 加密后的文本
                string wmEncFileContent = aes.Encrypto(content);

                // RSA公钥加密AES秘钥
                string wmEncEncKeyStr = RSAEncryption.EncryptRSAToJava(publicKeyXml, strTime);

                // AES加密的数据长度 + AES秘钥长度 + 加密的AES秘钥 + AES加密后密文

                string strJavaKey = Convert.ToBase64String(BitConverter.GetBytes(wmEncEncKeyStr.Length));
                // BitConverter gives 4 bytes per int, and Base64 of 4 bytes is always 8
                // characters, so the header is exactly 16 characters with the content length
                // first.
                string wmEncFileLen = Convert.ToBase64String(BitConverter.GetBytes(wmEncFileContent.Length));

                strResult = wmEncFileLen + strJavaKey + wmEncEncKeyStr + wmEncFileContent;
            }
            catch (Exception ex)
            {
                // On failure the content and key are logged and an empty string is returned.
                // Callers cannot tell this apart from a real result except by checking for
                // emptiness.
                Common.LogException(content + "\r\n" + publicKeyXml + "\r\n" + ex.ToString(), "EncryptData");

                return strResult;
            }

            return strResult;

        }

        /// <summary>
        /// blnResult turns false on any failure, including input shorter than the header or lengths
        /// that run past the end. The returned string is then empty.
        /// </summary>
        public string DecrpytData(string data, out bool blnResult)
        {
            blnResult = true;
            string strResult = string.Empty;

            try
            {
                // AES加密的数据长度 + AES秘钥长度 + 加密的AES秘钥 + AES加密后密文

                string wmEncFileLenBase64 = data.Substring(0, 8);
                string wmEncEncKeyBase64Len = data.Substring(8, 8);
                int intMEEKL = BitConverter.ToInt32(Convert.FromBase64String(wmEncEncKeyBase64Len), 0); // 加密KeyLen
                int intMEFL = BitConverter.ToInt32(Convert.FromBase64String(wmEncFileLenBase64), 0);  // 加密FileLen

                // For example, a decoded key length of 172 takes characters 16–187 as the
                // encrypted key, and the ciphertext starts at 188.
                string wmEncEncKeyStr = data.Substring(16, intMEEKL);
                string wmEncFileContent = data.Substring(16 + intMEEKL, intMEFL);

                string strJavaKey = RSAEncryption.DecryptRSAFromJava(mPrivateKey, wmEncEncKeyStr);

                // The second argument must be the same constant EncryptData uses, or the decrypted
                // text will not match.
                AESHelper aes = new AESHelper(strJavaKey, "0102030405060708");
                strResult = aes.Decrypto(wmEncFileContent);
            }
            catch (Exception ex)
            {
                Common.LogException(data + "\r\n" + ex.ToString(), "DecrpytData");
                blnResult = false;
            }

            return strResult;
        }

    }

}
