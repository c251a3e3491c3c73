/*
 * Implements a process-wide hybrid RSA/AES codec. A lazily created singleton loads an RSA key pair
 * from AirConfig, or generates one and saves it there. EncryptData then packs a payload under a
 * fresh AES key that is RSA-encrypted with the receiver's public key, and DecrpytData reverses
 * that packing with the local private key. The JSON helpers wrap and unwrap this packing inside an
 * object flagged with enc = 1.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using SeldeVia;

namespace GarroVik
{
    public class AirEncryption
    {
        string privateKeyXml;
        public string PublicKey { get; private set; }

        static AirEncryption instance = null;
        static object objLocker = new object();
        /// <summary>
        /// Set only when the constructor had to generate and save a new key pair, so callers can
        /// tell the stored public key changed.
        /// </summary>
        bool isUpdateKey = false;

        public bool IsUpdateKey { get { return isUpdateKey; } }

        /// <summary>
        /// Double-checked locking: the inner null test stops two threads that both saw null from
        /// each building an instance.
        /// </summary>
        public static AirEncryption Shares {
            get {
                if (instance == null) {
                    lock (objLocker) {
                        if (instance == null) {
                            instance = new AirEncryption();
                        }
                    }
                }
                return instance;
            }
        }

        public string PublicKeyMd5 { get; private set; }

        AirEncryption()
        {
            privateKeyXml = "";
            PublicKey = "";
            PublicKeyMd5 = "";

            try {
                privateKeyXml = AirConfig.Shares.PrivateKey;
                PublicKey = AirConfig.Shares.PublicKey;
                // Both halves are regenerated together whenever either is missing, so the stored
                // keys always form one pair.
                if (PublicKey.Length == 0 || privateKeyXml.Length == 0) {
                    privateKeyXml = RSAEncryption.GenerateRSAKeys();
                    AirConfig.Shares.PrivateKey = privateKeyXml;
                    PublicKey = RSAEncryption.GetRSAPublicKey(privateKeyXml);
                    AirConfig.Shares.PublicKey = PublicKey;
                    isUpdateKey = true;
                }
                PublicKeyMd5 = Common.GetHashString(PublicKey);
                AirConfig.Shares.IsEncryptionMode = true;
            }
            catch (Exception e)
            {
                // Any failure leaves the keys as empty strings and turns encryption mode off
                // rather than throwing out of the Shares getter.
                AirConfig.Shares.IsEncryptionMode = false;
                Log.Warning(e, "Failed!");
            }
        }

        /// <summary>
        /// The output is 8 Base64 chars for the content cipher length, 8 for the key cipher length,
        /// then the RSA-encrypted key, then the content cipher. A 4-byte int always Base64-encodes
        /// to exactly 8 chars with padding. An empty string is returned if any step throws.
        /// </summary>
        public string EncryptData(string content, string publicKeyXml)
        {
			string strResult = "";
			try {
                string strAesKey = GenerateAesKey();

                AESHelper aes = new AESHelper(strAesKey, Common.AES_KEY);
                string v_content_encoder = aes.Encrypto(content);
                string v_aeskey_encoder = RSAEncryption.EncryptRSAToJava(publicKeyXml, strAesKey);

				string v_aeskey_encoder_length = Convert.ToBase64String(BitConverter.GetBytes(v_aeskey_encoder.Length));

				strResult = Convert.ToBase64String(BitConverter.GetBytes(v_content_encoder.Length)) + v_aeskey_encoder_length + v_aeskey_encoder + v_content_encoder;
			}
			catch (Exception e) {
                Log.Warning(e, "Failed!");
			}

			return strResult;
        }

        /// <summary>
        /// The 8 random bytes become 16 lowercase hex chars, and that hex text is itself the AES
        /// key handed to AESHelper.
        /// </summary>
        static string GenerateAesKey()
        {
            byte[] bytes = new byte[8];
            using (RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider()) {
                rng.GetBytes(bytes);
            }
            return BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
        }

        public string DecrpytData(string data)
        {
            bool result = true;
            return DecrpytData(data, out result);
        }
        /// <summary>
        /// Data of 16 chars or fewer is returned unchanged as plaintext. On any failure blnResult
        /// is false and the original data is returned.
        /// </summary>
        public string DecrpytData(string data, out bool blnResult)
        {
            string strResult = data;
            blnResult = true;

			try {
				if (data.Length > 16) {
					string v_content_encoder_length = data.Substring(0, 8);
					// For example, length fields of 172 (key) and 44 (content) place the key
					// cipher at data[16..188) and the content cipher at data[188..232).
					int v_aeskey_encoder_length = BitConverter.ToInt32(Convert.FromBase64String(data.Substring(8, 8)), 0);
					int v_content_encoder_leng = BitConverter.ToInt32(Convert.FromBase64String(v_content_encoder_length), 0);

					string v_aeskey_encoder = data.Substring(16, v_aeskey_encoder_length);
					string v_content_encoder = data.Substring(16 + v_aeskey_encoder_length, v_content_encoder_leng);

                    AESHelper aes = new AESHelper(RSAEncryption.DecryptRSAFromJava(privateKeyXml, v_aeskey_encoder), Common.AES_KEY);
					strResult = aes.Decrypto(v_content_encoder);
				}
            }
            catch (Exception km)
            {
                Log.Warning(km, "Failed!");
                blnResult = false;
            }

            return strResult;
        }
		public string MakeEncrpytDataJson(string content, string publicKeyXml, string publickeyMd5)
        {
            // encrpyt json
            return JsonParser.SaveString(new JsonObject{
                { "enc", 1 },
                { "pubkey_md5", publickeyMd5 },
                { "content", EncryptData(content, publicKeyXml) }
            });
        }
		/// <summary>
		/// Returns the input when it is null, lacks enc = 1, or decoding throws. Decrypted text
		/// that does not parse to a JsonObject makes the "as" cast return null.
		/// </summary>
		public JsonObject Try2DecodeData(JsonObject dict) {
			JsonObject retDict = dict;
			if (dict != null && dict.ContainsKey("enc")) {
				try {
					// 这种情况下，是需要解密的
					if (dict.ContainsKey("enc") && dict["enc"] as JsonNumber == 1) {
						string decryData = dict["content"].ToString();
                        decryData = DecrpytData(decryData);
                        retDict = JsonParser.ParseJson(decryData) as JsonObject;
					}
				}
				catch (Exception km) {
                    Log.Warning(km, "Failed!");
				}
			}
			return retDict;
		}
	}
}
