/*
 * Holds one notification: its text, source app and device, click actions, and rules for which
 * users, languages, channels, devices and app versions an alert targets. Convert builds an
 * instance from a JSON object received over the socket, reading each optional key in turn;
 * alertType selects one of two sets of alert-specific keys. Convert returns null when the input is
 * null, when any step throws, or when the title and content both end up empty. Later, ExtraLinkUrl
 * turns LinkUrl into the final link, using ExtraParas and MsgID set by Convert and the current
 * socket user. The constructors start string fields as empty rather than null, AppInfo as null and
 * NeedInsertToDb as true.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using Newtonsoft.Json;
using AppKit;
using Serilog;

namespace GarroVik
{
	/// <summary>
	/// Instances come from Convert when a socket message is parsed, from a call state, or from the
	/// app-based constructors; TryParse recovers one from an untyped object.
	/// </summary>
	public class AirNotify : IAirMsg
	{
		#region Public properties

		public string ApkID;
		public string Title;
		public string Content;
		public string Progress;
		/// <summary>
		/// Message id from the "id" key; ExtraLinkUrl and the open-type-2 link both place it into
		/// URLs.
		/// </summary>
		public string MsgID;
		/// <summary>
		/// Set only through the five-argument constructor; otherwise it stays 0.
		/// </summary>
		public int DataState;
		public Int32 TipCount;

		private bool allowResizeWindow;
		public bool AllowResizeWindow
		{
			get
			{
				return allowResizeWindow;
			}

			set
			{
				allowResizeWindow = value;
			}
		}
		
		private string sbnKey;
		public string SbnKey
		{
			get
			{
				return sbnKey;
			}

			set
			{
				sbnKey = value;
			}
		}

		private string chatId;
		public string ChatId
		{
			get
			{
				// A null value set from outside still reads back as "", so callers never see null
				// here.
				if (chatId == null)
				{
					return "";
				}
				return chatId;
			}

			set
			{
				chatId = value;
			}
		}
		public int AlertLoginLevel;
		public string LinkUrl;
		public JsonArray ExtraParas;
		public string ExtraLinkUrl
		{
			get
			{
				if (LocalizationExtensions.IsEmpty(LinkUrl))
				{
					return "";
				}
				string url = LinkUrl;
				url = url.Replace("<language>", AirConfig.Shares.CLanguageName.ToLower());
				if (ExtraParas != null)
				{
					UriBuilder uriBuilder = new UriBuilder(url);
					// Parsing the existing query first keeps parameters already in LinkUrl, such
					// as a=1, when the query is rebuilt below.
					NameValueCollection nameValueCollection = HttpUtility.ParseQueryString(uriBuilder.Query);
					foreach (IJsonType para in ExtraParas)
					{
						JsonObject jsonObject = para as JsonObject;
						string paraName = LocalizationExtensions.GetString(jsonObject, "name", false);
						string paraType = LocalizationExtensions.GetString(jsonObject, "t", false);
						JsonArray paraSources = LocalizationExtensions.GetArray(jsonObject, "p");
						// An entry with no name, no type or no "p" source array adds nothing.
						if (LocalizationExtensions.IsEmpty(paraName))
						{
							continue;
						}
						if (LocalizationExtensions.IsEmpty(paraType))
						{
							continue;
						}
						if (paraSources == null)
						{
							continue;
						}
						// Type "j" gathers every matching source into one JSON object, keyed by
						// the source string itself. That object is serialized, encrypted, and
						// added as a single parameter value. Sources tied to the user add nothing
						// while no user is logged in.
						if (paraType == "j")
						{
							JsonObject encryptParas = new JsonObject();
							foreach (IJsonType source in paraSources)
							{
								string value = (source as JsonString).Value;
								if (value == "")
								{
									if (AirSocket.Shares.User != null)
									{
										// AccountId must parse as a long here; an exception from
										// long.Parse leaves this getter.
										encryptParas.Add(value, long.Parse(AirSocket.Shares.User.AccountId));
									}
								}
								else if (value == "")
								{
									if (AirSocket.Shares.User != null)
									{
										encryptParas.Add(value, AirSocket.Shares.User.DeviceID);
									}
								}
								else if (value == "")
								{
									encryptParas.Add(value, DateTimeHelper.ToUnixMilliseconds(DateTime.Now));
								}
								else if (value == "")
								{
									if (AirSocket.Shares.User != null)
									{
										encryptParas.Add(value, AirSocket.Shares.User.Account);
									}
								}
								else if (value == "")
								{
									if (AirSocket.Shares.User != null)
									{
										encryptParas.Add(value, AirSocket.Shares.User.NickName);
									}
								}
								else if (value == "#")
								{
									encryptParas.Add(value, MsgID);
								}
							}
							// The parameter is added even when no source matched; in that case the
							// encrypted text is that of an empty object.
							nameValueCollection.Add(paraName, AirHelper.GetEncryptString(JsonParser.SaveString(encryptParas)));
						}
						else
						{
							// Any other type keeps only the last matching source, because each
							// match overwrites paraValue. With sources ["x", "#"], "x" matches
							// nothing and the value is MsgID. If no source matches, the parameter
							// is left out.
							object paraValue = null;
							foreach (IJsonType source in paraSources)
							{
								string value2 = (source as JsonString).Value;
								if (value2 == "")
								{
									if (AirSocket.Shares.User != null)
									{
										paraValue = AirSocket.Shares.User.AccountId;
									}
								}
								else if (value2 == "")
								{
									if (AirSocket.Shares.User != null)
									{
										paraValue = AirSocket.Shares.User.DeviceID;
									}
								}
								else if (value2 == "")
								{
									paraValue = DateTimeHelper.ToUnixMilliseconds(DateTime.Now);
								}
								else if (value2 == "")
								{
									if (AirSocket.Shares.User != null)
									{
										paraValue = AirSocket.Shares.User.Account;
									}
								}
								else if (value2 == "")
								{
									if (AirSocket.Shares.User != null)
									{
										paraValue = AirSocket.Shares.User.NickName;
									}
								}
								else if (value2 == "#")
								{
									paraValue = MsgID;
								}
							}
							if (paraValue != null)
							{
								nameValueCollection.Add(paraName, paraValue.ToString());
							}
						}
					}
					// The rebuilt query string comes from the collection's ToString, which
					// URL-encodes names and values.
					uriBuilder.Query = nameValueCollection.ToString();
					url = uriBuilder.ToString();
				}
				// The plain and the extended URL both pass through here, so basic info is appended
				// after any custom parameters.
				return WebHelper.Share.AppendBasicInfoToUrl(url, true, true);
			}
		}

		private JsonObject actionParams;
		public JsonObject ActionParams
		{
			get
			{
				return actionParams;
			}

			set
			{
				actionParams = value;
			}
		}

		private string actionKey;
		public string ActionKey
		{
			get
			{
				return actionKey;
			}

			set
			{
				actionKey = value;
			}
		}

		private string actionMethod;
		public string ActionMethod
		{
			get
			{
				return actionMethod;
			}

			set
			{
				actionMethod = value;
			}
		}

		//The type of this notification.
		private AirNotifyType notifyType;
		public AirNotifyType NotifyType
		{
			get
			{
				return notifyType;
			}

			set
			{
				notifyType = value;
			}
		}

		//True for alert and friend notifications.
		public bool IsSystemNotication
		{
			get
			{
				return NotifyType == AirNotifyType.Alert || NotifyType == AirNotifyType.FriendAdd ||
					NotifyType == AirNotifyType.FriendResult;
			}
		}

		//True for not automatic closing this notification.
		private bool ignoreAutoClose;
		public bool IgnoreAutoClose
		{
			get
			{
				return ignoreAutoClose;
			}

			set
			{
				ignoreAutoClose = value;
			}
		}

		//Information about this notification's app.
		private AppInfo appInfo;
		public AppInfo AppInfo
		{
			get
			{
				return appInfo;
			}

			set
			{
				appInfo = value;
			}
		}

		private long nid;
		public long NID
		{
			get
			{
				return nid;
			}

			set
			{
				nid = value;
			}
		}

		private string identifier;
		public string Identifier
		{
			get
			{
				return identifier;
			}

			set
			{
				identifier = value;
			}
		}

		private string pid;
		public string PID
		{
			get
			{
				return pid;
			}

			set
			{
				pid = value;
			}
		}

		private string pidSrc;
		public string PIDSrc
		{
			get
			{
				return pidSrc;
			}

			set
			{
				pidSrc = value;
			}
		}
		//Source of the notification.
		private string fromSource;
		public string From
		{
			get
			{
				return fromSource;
			}

			set
			{
				fromSource = value;
			}
		}

		//Device that sends this notification.
		private AirDevice device;
		public AirDevice Device
		{
			get
			{
				return device;
			}

			set
			{
				device = value;
			}
		}

		//Type of this notification.
		private string pType;
		public string PType
		{
			get
			{
				return pType;
			}

			set
			{
				pType = value;
			}
		}

		//True if this notification is a reply message.
		private bool isReply;
		public bool IsReply
		{
			get
			{
				return isReply;
			}

			set
			{
				isReply = value;
			}
		}

		//True if this notification is unread.
		private bool isUnread;
		public bool IsUnread
		{
			get
			{
				return isUnread;
			}

			set
			{
				isUnread = value;
			}
		}

		private List<ActionObject> actions;
		/// <summary>
		/// Created lazily, so Convert can add to it without a null check; assigning null makes the
		/// next read start a fresh empty list.
		/// </summary>
		public List<ActionObject> Actions
		{
			get
			{
				if (actions == null)
				{
					actions = new List<ActionObject>();
				}
				return actions;
			}

			set
			{
				actions = value;
			}
		}

		private bool isCollect;
		public bool IsCollect
		{
			get
			{
				return isCollect;
			}

			set
			{
				isCollect = value;
			}
		}

		private bool needInsertToDb;
		/// <summary>
		/// Starts true in the constructor. Convert combines it only with &amp;=, so parsing can
		/// clear it but never set it again.
		/// </summary>
		public bool NeedInsertToDb
		{
			get
			{
				return needInsertToDb;
			}

			set
			{
				needInsertToDb = value;
			}
		}

		/// <summary>
		/// The Alert* fields are filled only by Convert's alert-type branches; they hold targeting
		/// rules, not display text.
		/// </summary>
		public string AlertLanguage;
		public string AlertDeviceType;
		public int AlertAppVerStart;
		public int AlertAppVerEnd;
		/// <summary>
		/// From the "type" key in the second branch; the value 2 makes Convert rewrite LinkUrl with
		/// an encrypted user and message pair.
		/// </summary>
		public int AlertOpenType;

		public bool AlertOnlyBete;

		private bool notShowAgain;
		public bool NotShowAgain
		{
			get
			{
				return notShowAgain;
			}

			set
			{
				notShowAgain = value;
			}
		}

		public string AlertChannel;
		public bool ShowDeviceInfo;
		public bool CanbeOverwritten;
		public DateTime Date;

		/// <summary>
		/// Unix milliseconds at the moment Convert built the instance.
		/// </summary>
		public long CreatedTime;
		public long LastDisplayTime;
		public Action Action;
		public NSImage Icon;
		public bool IsSaving;
		public bool HasDisplay;
		public bool State;
		#endregion

		#region Convert methods
		/// <summary>
		/// Parses app info given as JSON text; a null or empty string leaves AppInfo unchanged.
		/// Each key is optional, and "time" is read as a millisecond number converted to local
		/// time. When called from Convert, an exception here is caught there and the whole
		/// notification is dropped.
		/// </summary>
		public void ConvertAppInfo(string appInfo)
		{
			if (!string.IsNullOrEmpty(appInfo))
			{
				AppInfo appInfo2 = new AppInfo();
				JsonObject jsonObject = JsonParser.ParseJson(appInfo) as JsonObject;
				if (jsonObject.ContainsKey("name"))
				{
					appInfo2.Name = LocalizationExtensions.GetString(jsonObject, "name", false);
				}
				if (jsonObject.ContainsKey("time"))
				{
					appInfo2.Date = DateTimeHelper.ToLocaltimeFromMilliseconds((jsonObject["time"] as JsonNumber).Value);
				}
				if (jsonObject.ContainsKey("size"))
				{
					appInfo2.Size = LocalizationExtensions.GetString(jsonObject, "size", false);
				}
				if (jsonObject.ContainsKey("version"))
				{
					appInfo2.Ver = LocalizationExtensions.GetString(jsonObject, "version", false);
				}
				if (jsonObject.ContainsKey(""))
				{
					appInfo2.IconMd5 = LocalizationExtensions.GetString(jsonObject, "", false);
				}
				// Replaces AppInfo as a whole, so fields set on an earlier AppInfo are lost;
				// Convert reads "iconSetMd5" after this call, so that key wins over the icon value
				// parsed here.
				this.AppInfo = appInfo2;
			}
		}

		//Parses json format into AirNotify object.
		//Output:
		//  AirNotify or null.
		public static AirNotify Convert(AirSocket airSocket, JsonObject dict, string alertType = "")
		{
			AirNotify airNotify = null;
			try
			{
				if (dict == null)
				{
					return null;
				}
				// Each parse gets a new PID and creation time; Identifier is copied from PID at
				// the end, so the two match.
				airNotify = new AirNotify
				{
					PID = AirCommon.CreatePid(),
					CreatedTime = DateTimeHelper.CurrentUnixMilliseconds
				};
				// Keys are all optional; a missing key leaves the constructor default in place.
				if (dict.ContainsKey("oid"))
				{
					airNotify.NID = LocalizationExtensions.GetLong(dict, "oid");
				}
				if (dict.ContainsKey("pkg"))
				{
					airNotify.ApkID = LocalizationExtensions.GetString(dict, "pkg", false);
				}
				if (dict.ContainsKey("id"))
				{
					airNotify.MsgID = LocalizationExtensions.GetString(dict, "id", false);
				}
				if (dict.ContainsKey("title"))
				{
					airNotify.Title = LocalizationExtensions.GetString(dict, "title", false);
				}
				if (dict.ContainsKey(""))
				{
					airNotify.IsReply = LocalizationExtensions.GetBool(dict, "");
				}
				if (dict.ContainsKey(""))
				{
					airNotify.ChatId = LocalizationExtensions.GetString(dict, "", false);
				}
				if (dict.ContainsKey("sbn"))
				{
					airNotify.SbnKey = LocalizationExtensions.GetString(dict, "sbn", false);
				}
				if (dict.ContainsKey(""))
				{
					airNotify.LinkUrl = ((dict[""] as JsonString).Value);
				}
				if (dict.ContainsKey(""))
				{
					airNotify.AlertLoginLevel = LocalizationExtensions.GetInt(dict, "");
				}
				if (dict.ContainsKey(""))
				{
					// Content only fills while still empty; the unconditional assignment after app
					// info overwrites it whenever that key is present.
					if (string.IsNullOrEmpty(airNotify.Content))
					{
						airNotify.Content = ((dict[""] as JsonString).Value);
					}
				}
				// Key meanings depend on alertType. This branch reads typed JSON values, while the
				// next reads strings and converts them. An alertType matching neither branch
				// parses only the common keys.
				if (LocalizationExtensions.Compare(alertType, ""))
				{
					if (dict.ContainsKey("ica"))
					{
						// Stored inverted: "ica": true gives IgnoreAutoClose false.
						airNotify.IgnoreAutoClose = !(LocalizationExtensions.GetBool(dict, "ica"));
					}
					if (dict.ContainsKey("ncic"))
					{
						// Stays true only when "ncic" is true, and only if it was already true.
						airNotify.NeedInsertToDb &= LocalizationExtensions.GetBool(dict, "ncic");
					}
					if (dict.ContainsKey("nctool"))
					{
						// Channel, device type and language are stored as the JSON text of
						// whatever value was sent. For example, an array ["en","fr"] is kept as
						// that text, not as a list.
						airNotify.AlertChannel = JsonParser.SaveString((dict["nctool"]));
					}
					if (dict.ContainsKey("ncap"))
					{
						airNotify.AlertDeviceType = JsonParser.SaveString((dict["ncap"]));
					}
					if (dict.ContainsKey("ncpla"))
					{
						airNotify.AlertLanguage = JsonParser.SaveString((dict["ncpla"]));
					}
					if (dict.ContainsKey("adis"))
					{
						airNotify.AlertAppVerStart = LocalizationExtensions.GetInt(dict, "adis");
					}
					if (dict.ContainsKey("adie"))
					{
						airNotify.AlertAppVerEnd = LocalizationExtensions.GetInt(dict, "adie");
					}
					if (dict.ContainsKey("ncais"))
					{
						// The "ncais" object carries the click action. Its type becomes ActionKey,
						// its label ActionMethod, its data ActionParams, and "para2" becomes
						// ExtraParas, which ExtraLinkUrl reads later.
						JsonObject jsonObject = LocalizationExtensions.GetObject(dict, "ncais");
						if (jsonObject.ContainsKey("type"))
						{
							airNotify.ActionKey = LocalizationExtensions.GetString(jsonObject, "type", false);
						}
						if (jsonObject.ContainsKey("label"))
						{
							airNotify.ActionMethod = LocalizationExtensions.GetString(jsonObject, "label", false);
						}
						if (jsonObject.ContainsKey("data"))
						{
							airNotify.ActionParams = LocalizationExtensions.GetObject(jsonObject, "data");
						}
						if (jsonObject.ContainsKey("para2"))
						{
							airNotify.ExtraParas = LocalizationExtensions.GetArray(jsonObject, "para2");
						}
						// Link rewriting runs only when both an action key and action data are
						// present.
						if (!LocalizationExtensions.IsEmpty(airNotify.ActionKey) && airNotify.ActionParams != null)
						{
							JsonObject jsonObject2 = airNotify.ActionParams;
							string actionKey = airNotify.ActionKey;
							if (actionKey == "")
							{
								airNotify.LinkUrl = LocalizationExtensions.GetString(jsonObject2, "url", false);
							}
							else if (actionKey == "H")
							{
								if (jsonObject2.ContainsKey(""))
								{
									if (!LocalizationExtensions.Invalid(airSocket))
									{
										JsonArray jsonArray = LocalizationExtensions.GetArray(jsonObject2, "");
										string linkUrl = airNotify.LinkUrl;
										// Substitution needs a valid socket and an existing
										// LinkUrl. Each non-empty array entry names one user field
										// to insert, and the rewritten link is stored only after
										// the loop.
										if (!LocalizationExtensions.IsEmpty(linkUrl))
										{
											foreach (IJsonType jsonType in jsonArray)
											{
												string value = (jsonType as JsonString).Value;
												if (LocalizationExtensions.IsEmpty(value))
												{
													continue;
												}
												if (value == "\0")
												{
													linkUrl = linkUrl.Replace("", string.Format("", airSocket.User.AccountId));
												}
												else if (value == "")
												{
													// The nickname and account are URL-encoded before
													// insertion; the account id is inserted as is.
													linkUrl = linkUrl.Replace("", string.Format("", WebHelper.Share.UrlEncode(airSocket.User.NickName)));
												}
												else if (value == "")
												{
													linkUrl = linkUrl.Replace("", string.Format("", WebHelper.Share.UrlEncode(airSocket.User.Account)));
												}
												else if (value == "")
												{
													// The token is an MD5 of the configured salt
													// followed by the MD5 of AccountId joined with
													// Account.
													string token = LocalizationExtensions.ToMD5(AirConfig.Shares.Ann_Token_Salt + LocalizationExtensions.ToMD5(airSocket.User.AccountId + airSocket.User.Account));
													linkUrl = linkUrl.Replace("", string.Format("", token));
												}
											}
											airNotify.LinkUrl = linkUrl;
										}
									}
								}
							}
						}
					}
					if (dict.ContainsKey("alertOnlyBeta"))
					{
						airNotify.AlertOnlyBete = LocalizationExtensions.GetBool(dict, "alertOnlyBeta");
					}
				}
				else if (LocalizationExtensions.Compare(alertType, ""))
				{
					if (dict.ContainsKey("ica"))
					{
						// This branch compares "ica" as a string instead of reading a bool.
						airNotify.IgnoreAutoClose = (LocalizationExtensions.GetString(dict, "ica", false) == "");
					}
					if (dict.ContainsKey("ncic"))
					{
						airNotify.NeedInsertToDb &= (LocalizationExtensions.GetString(dict, "ncic", false) != "");
					}
					if (dict.ContainsKey("clickActionPara"))
					{
						airNotify.ActionKey = LocalizationExtensions.GetString(dict, "clickActionPara", false);
					}
					if (dict.ContainsKey("ncpla"))
					{
						string language = LocalizationExtensions.GetString(dict, "ncpla", false);
						// The marker is removed first. A non-empty value other than "*" is then
						// wrapped starting with "[". An empty value or "*" is stored unchanged, so
						// "*" stays "*".
						if (language.IndexOf("<ANS-TOKEN-SRC-USER>") != -1)
						{
							language = language.Replace("<ANS-TOKEN-SRC-USER>", "");
						}
						if (!LocalizationExtensions.IsEmpty(language) && !LocalizationExtensions.Compare(language, "*"))
						{
							airNotify.AlertLanguage = "[" + language + "<ANS-TOKEN-SRC-DID>";
						}
						else
						{
							airNotify.AlertLanguage = language;
						}
					}
					if (dict.ContainsKey("nctool"))
					{
						string channel = LocalizationExtensions.GetString(dict, "nctool", false);
						if (channel.IndexOf("<ANS-TOKEN-SRC-USER>") != -1)
						{
							channel = channel.Replace("<ANS-TOKEN-SRC-USER>", "");
						}
						if (!LocalizationExtensions.IsEmpty(channel) && !LocalizationExtensions.Compare(channel, "*"))
						{
							airNotify.AlertChannel = "[" + channel + "<ANS-TOKEN-SRC-DID>";
						}
						else
						{
							airNotify.AlertChannel = channel;
						}
					}
					if (dict.ContainsKey("adis"))
					{
						string verStart = LocalizationExtensions.GetString(dict, "adis", false).Replace("<ANS-TOKEN-SRC-MID>", "");
						// Non-numeric text such as "abc" gives 0, while "120" gives 120. An empty
						// string skips TryParse and keeps the default 0.
						if (!LocalizationExtensions.IsEmpty(verStart) && !int.TryParse(verStart, out airNotify.AlertAppVerStart))
						{
							airNotify.AlertAppVerStart = 0;
						}
					}
					if (dict.ContainsKey("adie"))
					{
						string verEnd = LocalizationExtensions.GetString(dict, "adie", false).Replace("<ANS-TOKEN-SRC-MID>", "");
						if (!LocalizationExtensions.IsEmpty(verEnd) && !int.TryParse(verEnd, out airNotify.AlertAppVerEnd))
						{
							airNotify.AlertAppVerEnd = 0;
						}
					}
					if (dict.ContainsKey("ncap"))
					{
						// The sent value is wrapped in "[" on both sides. If the marker appears
						// anywhere in it, a fixed value is stored instead.
						string deviceType = "[" + LocalizationExtensions.GetString(dict, "ncap", false) + "[";
						if (LocalizationExtensions.ContainsEx(deviceType, "<ANS-TOKEN-SRC-TIME>", false))
						{
							airNotify.AlertDeviceType = "<ANS-TOKEN-SRC-NK>";
						}
						else
						{
							airNotify.AlertDeviceType = deviceType;
						}
					}
					if (dict.ContainsKey("type"))
					{
						airNotify.AlertOpenType = LocalizationExtensions.GetInt(dict, "type");
					}
					// |= can only set IsCollect, never clear it.
					airNotify.IsCollect |= dict.ContainsKey("/chat");
					// Open type 2 encrypts the user's AccountId and MsgID as compact JSON. It
					// picks "&" as the separator when the link already has a query and "?"
					// otherwise. AirSocket.Shares.User is read without a null check, so a missing
					// user throws and the catch below drops the notification.
					if (airNotify.AlertOpenType == 2)
					{
						string linkUrl2 = airNotify.LinkUrl;
						Newtonsoft.Json.Linq.JObject jobject = new Newtonsoft.Json.Linq.JObject();
						jobject.Add("", AirSocket.Shares.User.AccountId);
						jobject.Add("", airNotify.MsgID);
						string encryptString = AirHelper.GetEncryptString(jobject.ToString(Formatting.None));
						string urlFormat = "?userId=%d&aid=%s";
						if (linkUrl2.Contains("?"))
						{
							urlFormat = "&userId=%d&aid=%s";
						}
						airNotify.LinkUrl = string.Format(urlFormat, new object[]
							{
								linkUrl2,
								encryptString
							});
					}
				}
				if (dict.ContainsKey("appinfo"))
				{
					airNotify.ConvertAppInfo((dict["appinfo"] as JsonString).Value);
				}
				// The constructor leaves AppInfo null, so this guarantees an object before IconMd5
				// is written and before AppName reads it.
				if (airNotify.AppInfo == null)
				{
					airNotify.AppInfo = new AppInfo();
				}
				if (dict.ContainsKey("iconSetMd5"))
				{
					airNotify.AppInfo.IconMd5 = LocalizationExtensions.GetString(dict, "iconSetMd5", false);
				}
				if (dict.ContainsKey(""))
				{
					airNotify.Content = ((dict[""] as JsonString).Value);
				}
				if (dict.ContainsKey("pg"))
				{
					airNotify.Progress = ((dict["pg"] as JsonString).Value);
				}
				if (dict.ContainsKey(""))
				{
					// The number is taken as Unix milliseconds and converted to local time;
					// without this key, Date stays at the construction time.
					airNotify.Date = DateTimeHelper.ToLocaltimeFromMilliseconds(((long)(dict[""] as JsonNumber).Value));
				}
				if (dict.ContainsKey("ளೠ"))
				{
					// The value is base64 image data decoded into an NSImage.
					airNotify.Icon = ImageHelper.Base64ConvertToNSImage((dict["ளೠ"] as JsonString).Value);
				}
				if (dict.ContainsKey("ncc"))
				{
					IJsonType jsonType2 = dict["ncc"];
					// Only an array is read; entries that are not strings are skipped, and each
					// string serves as both ActionObject arguments.
					if (jsonType2.JsonTypeCode == JsonTypeCode.Array)
					{
						foreach (IJsonType jsonType3 in jsonType2 as JsonArray)
						{
							if (jsonType3.JsonTypeCode == JsonTypeCode.String)
							{
								JsonString jsonString = (jsonType3 as JsonString);
								airNotify.Actions.Add(new ActionObject(jsonString.Value, jsonString.Value, true));
							}
						}
					}
				}
				airNotify.Identifier = airNotify.PID;
				// A notification with nothing to show is dropped: a null or empty title together
				// with a null or empty content returns null.
				if (string.IsNullOrEmpty(airNotify.Title) && string.IsNullOrEmpty(airNotify.Content))
				{
					airNotify = null;
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "select message ANS");
				airNotify = null;
			}
			return airNotify;
		}
		#endregion

		#region Constructors
		/// <summary>
		/// Title is the phone number. With at least one contact, the first contact's company name
		/// becomes the content and its photo the icon; otherwise both keep their defaults.
		/// </summary>
		public AirNotify(AirCallState airCallstate) : this()
		{
			this.Device = airCallstate.Device;
			this.Title = airCallstate.PhoneNumber;
			if (airCallstate.Contacts.Count > 0)
			{
				PhoneContact phoneContact = airCallstate.Contacts[0];
				this.Content = phoneContact.CompanyName;
				this.Icon = phoneContact.Photo;
			}
		}

		/// <summary>
		/// Defaults every string to empty. It also sets ShowDeviceInfo, CanbeOverwritten and
		/// NeedInsertToDb to true, Date to now, and leaves AppInfo null.
		/// </summary>
		public AirNotify()
		{
			this.ApkID = string.Empty;
			this.Title = string.Empty;
			this.Content = string.Empty;
			this.Progress = string.Empty;
			this.MsgID = string.Empty;
			this.sbnKey = string.Empty;
			this.chatId = "";
			this.LinkUrl = string.Empty;
			this.AlertLanguage = string.Empty;
			this.AlertDeviceType = string.Empty;
			this.AlertChannel = string.Empty;
			this.actionKey = string.Empty;
			this.actionMethod = string.Empty;
			this.ShowDeviceInfo = true;
			this.CanbeOverwritten = true;
			this.Date = DateTime.Now;
			this.identifier = "";
			this.pid = ("");
			this.pidSrc = ("");
			this.fromSource = ("");
			this.pType = ("");
			this.needInsertToDb = true;
			this.AppInfo = null;
		}
		public AirNotify(string apkId, string title, AppInfo appInfo, bool state) : this()
		{
			this.ApkID = apkId;
			this.Title = title;
			this.State = state;
			this.AppInfo = appInfo;
		}
		/// <summary>
		/// Runs the four-argument constructor first, then adds the data state.
		/// </summary>
		public AirNotify(string apkId, string title, AppInfo appInfo, bool state, int dataState) : this(apkId, title, appInfo, state)
		{
			this.DataState = dataState;
		}
		#endregion

		/// <summary>
		/// Uses AppInfo.Name and falls back to Title when AppInfo is null or its name is empty.
		/// </summary>
		public string AppName
		{
			get
			{
				string empty = string.Empty;
				if (this.AppInfo != null)
				{
					empty = this.AppInfo.Name;
				}
				if (LocalizationExtensions.IsEmpty(empty))
				{
					empty = this.Title;
				}
				return empty;
			}
		}

		/// <summary>
		/// Does not parse text. It returns the object itself when its runtime type is AirNotify or
		/// a subclass, and null for null or any other type.
		/// </summary>
		public static AirNotify TryParse(object value)
		{
			AirNotify result = null;
			if (value != null && LocalizationExtensions.IsEqualOrSubclassOf<AirNotify>(value.GetType()))
			{
				result = (value as AirNotify);
			}
			return result;
		}
	}
}
