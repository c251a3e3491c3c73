/*
 * Runs a Google sign-in with the PKCE authorization-code flow. GotoAuth creates an instance that
 * generates a random state and code verifier, starts the local HTTP server, opens the consent URL
 * through AirHelper.OpenUrl, and registers itself in a static map under its state. When the local
 * server gets the redirect, it calls ResponseAuth, which finds the instance by state. That
 * instance exchanges the code plus its stored verifier on a background thread and raises a
 * register or login callback, depending on the returned token.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using SeldeVia;

namespace GarroVik
{
    public class AirGoogleOAuth
    {
		readonly string GoogleOAuthRedirectUrl;

		/// <summary>
		/// Keyed by the state value sent in the auth URL, so each redirect reaches the instance
		/// that began that request; unknown states are ignored.
		/// </summary>
		static Dictionary<string, AirGoogleOAuth> DictAirGoogleOAuth {
			get;
			set;
		}

		string codeVerifier;
		public static void GotoAuth()
		{
			AirGoogleOAuth obj = new AirGoogleOAuth();
			obj.RawCode();
		}

		public static void ResponseAuth(string state, string code)
        {
			if (DictAirGoogleOAuth.ContainsKey(state)) {
				DictAirGoogleOAuth[state].RawToken(code);
			}
        }
        void RawCode() {

            string state = randomDataBase64url(32);
            codeVerifier = randomDataBase64url(32);
            // The challenge is base64url(SHA-256(verifier)), matching code_challenge_method=S256.
            // Only the verifier is kept, for the later token exchange.
            string strBase64 = base64urlencodeNoPadding(sha256(codeVerifier));

            string strUrl = Common.IsDebug ? "http://127.0.0.1:1250" : "http://127.0.0.1:31878";

            Log.Debug("LocalHost " + strUrl);
            
			AirLocalHttpServer.Start();
			AirHelper.OpenUrl(String.Format("https://accounts.google.com/o/oauth2/v2/auth?client_id={0}&redirect_uri={1}&response_type=code&scope=email&nonce={2}&prompt=consent&state={3}&code_challenge={4}&code_challenge_method=S256", "YOUR_GOOGLE_CLIENT_ID", Uri.EscapeDataString(strUrl), GoogleOAuthRedirectUrl, state, strBase64, "S256"), false, true);
			DictAirGoogleOAuth[state] = this;
		}
        
        void RawToken(string code)
        {
            Log.Debug("Raw Token.");
            // The network call runs off the caller's thread. An empty response ends it with only a
            // log line.
            ThreadManager.Shares.Start("GoogleOAuth.ThreadRun-GetToken", () =>
            {
                string auth_url = String.Format(AirSetting.UrlGoogleOAuth, code, this.codeVerifier, AirConfig.Shares.SerialNumber, AirHelper.Device_Type);
                string response_string = WebHelper.Share.GetString (auth_url, 15, "", false).ToString();
                if (response_string.IsEmpty()) {
                    Log.Information("UrlGoogleOAuth Response is Empty !");
                    return;
                }

                JsonObject dict = JsonParser.ParseString(response_string);
                string token = dict.GetString("token", false);
                // Prefixes are compared case-insensitively, and a token that matches neither
                // produces no callback.
                if (token.IsNotEmpty())
                {
                    if (token.StartsWith("unregister", StringComparison.OrdinalIgnoreCase))
                    {
                        AirSocket.Shares.OnCallBack(AirMsgType.GoogleRegister, token);
                    }
                    else if (token.StartsWith("login", StringComparison.OrdinalIgnoreCase))
                    {
                        AirSocket.Shares.OnCallBack(AirMsgType.GoogleLogin, token);
                    }
                }
            });
        }
        #region Private
        /// <summary>
        /// Returns the text between the first startTag and the first endTag; for example, "a[b]c"
        /// with "[" and "]" gives "b". endTag is searched from the start of source, so it must come
        /// after startTag. An empty endTag returns everything after startTag, and a missing
        /// startTag returns an empty string.
        /// </summary>
        string GetMiddleString(string source, string startTag, string endTag)
        {
            string result = string.Empty;
            int startIndex = source.IndexOf(startTag, StringComparison.Ordinal);
            if (startIndex >= 0)
            {
                if (endTag.Length > 0)
                {
                    int endIndex = source.IndexOf(endTag, StringComparison.Ordinal);
                    if (endIndex > 0)
                    {
                        result = source.Substring(startIndex + startTag.Length, endIndex - (startIndex + startTag.Length));
                    }
                }
                else
                {
                    result = source.Substring(startIndex + startTag.Length);
                }
            }
            return result;
        }
        public void output(string output)
        {
            Console.WriteLine(output);
        }
        #endregion
        #region PKCE
        /// <summary>
        /// For example, 32 bytes Base64-encode to 44 chars including one '=', which leaves 43
        /// url-safe chars once the padding is stripped.
        /// </summary>
        public static string randomDataBase64url(uint length)
        {
            RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
            byte[] bytes = new byte[length];
            rng.GetBytes(bytes);
            return base64urlencodeNoPadding(bytes);
        }

        public static byte[] sha256(string inputStirng)
        {
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(inputStirng);
            SHA256Managed sha256 = new SHA256Managed();
            return sha256.ComputeHash(bytes);
        }

        /// <summary>
        /// For example, bytes FB FF encode to "+/8=", which becomes "-_8".
        /// </summary>
        public static string base64urlencodeNoPadding(byte[] buffer)
        {
            string base64 = System.Convert.ToBase64String(buffer);

            // Converts base64 to base64url.
            base64 = base64.Replace("+", "-");
            base64 = base64.Replace("/", "_");
            // Strips padding.
            base64 = base64.Replace("=", "");

            return base64;
        }

        #endregion
        public AirGoogleOAuth()
        {
            GoogleOAuthRedirectUrl = SeldeVia.Common.IsDebug ? "http://localhost:9000/google/mac/auth/success" : "https://auth.example/google/mac/auth/success";
        }

		static AirGoogleOAuth()
		{
			DictAirGoogleOAuth = new Dictionary<string, AirGoogleOAuth>();
		}
	}
}
