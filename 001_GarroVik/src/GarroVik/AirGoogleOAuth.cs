/*
 * Starts a Google sign-in in the browser using PKCE, then exchanges the returned authorization
 * code for a login or registration result. GotoAuth creates an instance, and CreateAuth generates
 * a random state and code verifier, starts the local HTTP server and opens the authorization URL.
 * CreateAuth then files the instance in the static mAuths map under its state. When ResponseAuth
 * later receives that state with a code, it looks the instance up so the exchange runs with the
 * matching verifier. The exchange runs in the background and forwards the server's answer to
 * AirSocket as either a GoogleRegister or a GoogleLogin callback.
 */
using System;
using System.Diagnostics;
using System.Text;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Security.Principal;
using GarroVik.Modules.Event;
using SeldeVia;

namespace GarroVik
{
		// See: https://developers.google.com/identity/protocols/OAuth2InstalledApp
		// and: https://tools.ietf.org/html/rfc7636#section-4.1
		public class AirGoogleOAuth
		{
				private const string authorizationEndpoint = @"https://accounts.google.com/o/oauth2/v2/auth";
				private readonly string clientID = Common.IsDebug ? "YOUR_DEBUG_GOOGLE_CLIENT_ID" : "YOUR_GOOGLE_CLIENT_ID";
				/// <summary>
				/// PKCE secret that is kept between the authorization request and the code
				/// exchange. It is sent only as its hash at first, and in plain form only during
				/// the exchange.
				/// </summary>
				private string mCodeVerifier;
				/// <summary>
				/// Maps each outstanding request's state value to the instance that owns its code
				/// verifier.
				/// </summary>
				private static Dictionary<string, AirGoogleOAuth> mAuths = new Dictionary<string, AirGoogleOAuth>();

				public static void GotoAuth()
				{
						AirGoogleOAuth proc = new AirGoogleOAuth();
						proc.CreateAuth();
				}

				public static void ResponseAuth(string state, string code)
				{
						// An unknown state is silently ignored, so a response that matches no
						// request started here triggers no exchange.
						if (mAuths.ContainsKey(state))
						{
								var pCur = mAuths[state];
								pCur.performCodeExchange(code);
						}
				}

				private void CreateAuth()
				{
						string state = randomDataBase64url(32);
						// 32 random bytes encode to 44 base64 characters with one "=" of padding.
						// Once the padding is stripped, the verifier is 43 characters long.
						mCodeVerifier = randomDataBase64url(32);
						// S256 challenge: the SHA-256 of the verifier's ASCII bytes,
						// base64url-encoded without padding. It must be derived from the same
						// verifier that performCodeExchange later sends.
						string code_challenge = base64urlencodeNoPadding(sha256(mCodeVerifier));

						string redirect_uri = Common.IsDebug ? "https://test-www.app.example/appOAuth.html" : "https://www.app.example/appOAuth.html";
						Log.Debug("redirect URI: " + redirect_uri);
						// Start the local
						AirLocalHttpServer.Start();

						AirHelper.OpenUrl(string.Format(@"{0}?response_type=code&scope=openid%20profile%20email&redirect_uri={1}&client_id={2}&state={3}&code_challenge={4}&code_challenge_method={5}",
								authorizationEndpoint,
								Uri.EscapeDataString(redirect_uri),
								clientID,
								state,
								code_challenge,
								"S256"), false);

						// Registers the instance under its state, so ResponseAuth can find it when
						// the redirect comes back.
						mAuths[state] = this;
				}

				private void performCodeExchange(string code)
				{
						Log.Debug("Exchanging code for tokens...");
						// The request runs off the calling thread under the name performCode, so
						// ResponseAuth returns right away.
						ThreadManager.Shares.Start("performCode", delegate
						{
								// The code and verifier go to the app's own endpoint from
								// AirSetting.UrlGoogleOAuth, together with the serial number and
								// device type, rather than straight to Google.
								string url = string.Format(AirSetting.UrlGoogleOAuth, code, mCodeVerifier, AirConfig.Share.SerialNumber, AirHelper.Device_Type);
								var val = WebHelper.Share.GetString(url, 15, "", false).ToString();
								if (val.IsEmpty())
								{
										Log.Information("AirGoogleOAuth.performCodeExchange->url:{0} is empty", url);
										return;
								}
								var rst = JsonParser.ParseString(val);
								string data = rst.GetString("data", false);
								// Only a non-empty "data" value that begins with one of the two
								// prefixes raises a callback. Any other value is dropped without
								// being logged.
								if (data.IsNotEmpty())
								{
										if (data.StartsWith("garrovik://registeraction/?", StringComparison.OrdinalIgnoreCase))
										{
												AirSocket.Shares.OnCallBack(AirMsgType.GoogleRegister, data);
										}
										else if (data.StartsWith("garrovik://loginAction?", StringComparison.OrdinalIgnoreCase))
										{
												AirSocket.Shares.OnCallBack(AirMsgType.GoogleLogin, data);

										}
								}

						}, null);
				}

				/// <summary>
				/// Returns the text between key1 and key2, or everything after key1 when key2 is
				/// empty, and an empty string when key1 is absent. For example, source "a=1&amp;b"
				/// with key1 "a=" and key2 "&amp;" gives pos1 0 and pos2 3, so the result is
				/// Substring(2, 1), which is "1".
				/// </summary>
				private string getSubstring(string source, string key1, string key2)
				{
						string ret = string.Empty;
						int pos1 = source.IndexOf(key1, StringComparison.Ordinal);

						if (pos1 >= 0)
						{
								if (key2.Length > 0)
								{
										int pos2 = source.IndexOf(key2, StringComparison.Ordinal);
										if (pos2 > 0)
										{
												ret = source.Substring(pos1 + key1.Length, pos2 - (pos1 + key1.Length));
										}
								}
								else
								{
										ret = source.Substring(pos1 + key1.Length);
								}
						}
						return ret;
				}

				public void output(string output)
				{
						Console.WriteLine(output);
				}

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

				public static string base64urlencodeNoPadding(byte[] buffer)
				{
						// Maps "+" to "-" and "/" to "_", then drops the "=" padding, producing
						// the URL-safe form that PKCE requires.
						string base64 = Convert.ToBase64String(buffer);

						// Converts base64 to base64url.
						base64 = base64.Replace("+", "-");
						base64 = base64.Replace("/", "_");
						// Strips padding.
						base64 = base64.Replace("=", "");

						return base64;
				}
		}
}
