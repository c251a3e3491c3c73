/*
 * Keeps, for each account, a list of favorite path names per device id, cached locally through
 * AirConfig and synchronized with a server. GetInstance hands out one shared instance per account.
 * Load reads the local copy and then starts a background pull. Each edit method rebuilds the
 * device's JArray, marks the state dirty, saves it locally and can start a background push. Local
 * and server data share one shape, a "data" object holding last_modify, is_update, my_favorites as
 * a serialized string, default_favorites and allow_delete, and Convert parses it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarroVik
{
	public class AirMyFavorite
	{
		/// <summary>
		/// Maps a device id to its JArray of path names. Edit methods replace a device's array as a
		/// whole rather than changing it in place.
		/// </summary>
		private Dictionary<string, JArray> _myFavorites;

		private static AirMyFavorite _instance;

		private static object _locker;

		/// <summary>
		/// Static, so every instance reads the same user. The parameterless constructor used by
		/// Convert leaves it unchanged.
		/// </summary>
		private static AirUser _airUser;

		/// <summary>
		/// Server timestamp of the last accepted state. SyncFromServer takes a pulled copy only if
		/// its value is greater than this one.
		/// </summary>
		private long _lastModify;

		private bool _isUpdate;

		private bool _isSyncFromServer;

		private bool _isDirty;

		private JArray _defaultFavorites;

		private JArray _allowDeleteFavorites;

		static AirMyFavorite()
		{
			_instance = null;
			_locker = new object();
			_airUser = null;
		}

		public long LastModify
		{
			get
			{
				return _lastModify;
			}
			set
			{
				_lastModify = value;
			}
		}

		public bool IsUpdate
		{
			get
			{
				return _isUpdate;
			}
			set
			{
				_isUpdate = value;
			}
		}

		public bool IsSyncFromServer
		{
			get
			{
				return _isSyncFromServer;
			}
			set
			{
				_isSyncFromServer = value;
			}
		}

		public bool IsDirty
		{
			get
			{
				return _isDirty;
			}
			set
			{
				_isDirty = value;
			}
		}

		public JArray DefaultFavorites
		{
			get
			{
				if (_defaultFavorites == null)
				{
					_defaultFavorites = new JArray();
				}
				return _defaultFavorites;
			}
			set
			{
				_defaultFavorites = value;
			}
		}

		public JArray AllowDeleteFavorites
		{
			get
			{
				if (_allowDeleteFavorites == null)
				{
					_allowDeleteFavorites = new JArray();
				}
				return _allowDeleteFavorites;
			}
			set
			{
				_allowDeleteFavorites = value;
			}
		}

		/// <summary>
		/// If the stored account differs from user's, the old instance is disposed and a new one is
		/// built for user. A null user returns the current instance if there is one. When no
		/// instance exists, user must be non-null, because the constructor clones it.
		/// </summary>
		public static AirMyFavorite GetInstance(AirUser user)
		{
			if (_airUser != null && user != null && !_airUser.AccountId.Compare(user.AccountId))
			{
				if (_instance != null)
				{
					_instance.Dispose();
				}
				_instance = null;
			}
			if (_instance == null)
			{
				lock (_locker)
				{
					_instance = new AirMyFavorite(user);
				}
			}
			return _instance;
		}

		/// <summary>
		/// Returns null until GetInstance has run, and again after Dispose.
		/// </summary>
		public static AirMyFavorite Instance
		{
			get
			{
				if (_instance != null)
				{
					return _instance;
				}
				return null;
			}
		}

		public AirMyFavorite(AirUser user)
		{
			_myFavorites = new Dictionary<string, JArray>();
			// Replaces the static user that every instance's saves and syncs are keyed by.
			_airUser = user.Clone();
		}

		public AirMyFavorite()
		{
			_myFavorites = new Dictionary<string, JArray>();
		}

		/// <summary>
		/// Clears the static instance and user as well, so the next GetInstance call builds a new
		/// object.
		/// </summary>
		public void Dispose()
		{
			if (_myFavorites != null)
			{
				_myFavorites.Clear();
			}
			_myFavorites = null;
			_instance = null;
			_airUser = null;
			_defaultFavorites = null;
			_allowDeleteFavorites = null;
		}

		private void BeginSyncFromServer()
		{
			ThreadManager.Shares.Start(Locale.Instance["OL_712"], new ThreadStart(SyncFromServerWorker), null);
		}

		/// <summary>
		/// Sends the account id encrypted in the query string and reads the reply only when
		/// "result" is 1. Example: if the server's last_modify is 20 and the local one is 15, maps,
		/// defaults, LastModify and IsUpdate are taken and saved. If the server's value is 15 or
		/// less, local data stays, but IsSyncFromServer is still set.
		/// </summary>
		public void SyncFromServer()
		{
			JObject jobj = new JObject();
			jobj.Add("account_id", _airUser.AccountId);
			string param = AirHelper.GetEncryptString(jobj.ToString(Formatting.None), AirCommon.Get_New_Key);
			string url = string.Format(AirSetting.UrlGetFavorites, param);
			ExecuteResult result = WebHelper.Share.GetString(url);
			if (result.Code == ResultCode.Success)
			{
				JObject jr = result.ToString().ToJObject();
				if (jr != null && jr.GetValue<int>("result") == 1)
				{
					AirMyFavorite obj = Convert(result.ToString());
					if (obj != null && obj.LastModify > LastModify)
					{
						MyFavorites = obj.MyFavorites;
						AllowDeleteFavorites = obj.AllowDeleteFavorites;
						DefaultFavorites = obj.DefaultFavorites;
						LastModify = obj.LastModify;
						IsUpdate = true;
						Save(true, LastModify);
					}
					IsSyncFromServer = true;
				}
			}
		}

		/// <summary>
		/// A path that is not a default can always be removed. A default path can be removed only
		/// if it also appears in AllowDeleteFavorites.
		/// </summary>
		public bool AllowRemove(string pathName)
		{
			bool result = false;
			if (IsDefaultFavorites(pathName))
			{
				if (AllowDeleteFavorites != null && AllowDeleteFavorites.Count > 0)
				{
					foreach (JToken item in AllowDeleteFavorites)
					{
						if (item.ToString().Compare(pathName))
						{
							result = true;
							break;
						}
					}
				}
			}
			else
			{
				result = true;
			}
			return result;
		}

		public bool IsDefaultFavorites(string pathName)
		{
			bool result = false;
			if (DefaultFavorites != null && DefaultFavorites.Count > 0)
			{
				foreach (JToken item in DefaultFavorites)
				{
					if (item.ToString().Compare(pathName))
					{
						result = true;
						break;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// The local save uses the current time with isUpdate false, so LastModify does not move.
		/// It advances only when SyncToServerWorker receives the server's timestamp.
		/// </summary>
		public void SyncToServer(bool syncToLocal = true)
		{
			if (syncToLocal)
			{
				Save(false, DateTimeHelper.CurrentUnixMilliseconds);
			}
			ThreadStart ff = new ThreadStart(SyncToServerWorker);
			ThreadManager.Shares.Start(Locale.Instance["OL_823"], ff, null);
		}

		/// <summary>
		/// A device with no entry gets a deep copy of the defaults stored under its id, so later
		/// edits do not change DefaultFavorites. On an exception the error is logged and whatever
		/// was collected so far is returned.
		/// </summary>
		public List<string> GetFavorites(string deviceId, bool allowSync = false)
		{
			List<string> lst = new List<string>();
			try
			{
				if (allowSync)
				{
					SyncFromServer();
				}
				JArray arrr = MyFavorites.ContainsKey(deviceId) ? MyFavorites[deviceId] : null;
				if (arrr == null)
				{
					MyFavorites[deviceId] = (DefaultFavorites.DeepClone() as JArray);
					arrr = MyFavorites[deviceId];
				}
				if (arrr != null)
				{
					foreach (JToken item in arrr)
					{
						lst.Add(item.ToString());
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex.ToString(), new object[]
				{
					string.Format(Locale.Instance["OL_851"], deviceId)
				});
			}
			return lst;
		}

		/// <summary>
		/// Each path is appended only if no entry matches it by Compare, and this includes paths
		/// added earlier in the same call. Example: ["a","b","a"] on a device with no entry gives
		/// ["a","b"]. The device's entry is set even when nothing was added.
		/// </summary>
		public void Insert(string deviceId, string[] pathNames, bool syncToServer = true)
		{
			JArray arrr = MyFavorites.ContainsKey(deviceId) ? MyFavorites[deviceId] : null;
			bool isExists = false;
			foreach (string item in pathNames)
			{
				if (arrr != null)
				{
					foreach (JToken src in arrr)
					{
						bool samePath = src.ToString().Compare(item);
						isExists = samePath;
						if (isExists)
						{
							break;
						}
					}
				}
				if (!isExists)
				{
					if (arrr == null)
					{
						arrr = new JArray();
					}
					arrr.Add(JToken.FromObject(item));
				}
			}
			MyFavorites[deviceId] = arrr;
			IsDirty = true;
			if (syncToServer)
			{
				SyncToServer(true);
			}
		}

		/// <summary>
		/// Same rule as the array overload, applied to a single path.
		/// </summary>
		public void Insert(string deviceId, string pathName, bool syncToServer = true)
		{
			JArray arrr = MyFavorites.ContainsKey(deviceId) ? MyFavorites[deviceId] : null;
			bool isExists = false;
			if (arrr != null)
			{
				foreach (JToken src in arrr)
				{
					bool samePath = src.ToString().Compare(pathName);
					isExists = samePath;
					if (isExists)
					{
						break;
					}
				}
			}
			if (!isExists)
			{
				if (arrr == null)
				{
					arrr = new JArray();
				}
				arrr.Add(JToken.FromObject(pathName));
			}
			MyFavorites[deviceId] = arrr;
			IsDirty = true;
			if (syncToServer)
			{
				SyncToServer(true);
			}
		}

		/// <summary>
		/// Goes through GetFavorites, so checking a device with no entry stores the default list
		/// for that device.
		/// </summary>
		public bool Exists(string deviceId, string pathName)
		{
			bool isExists = false;
			foreach (string pathNameSrc in GetFavorites(deviceId, false))
			{
				bool samePath = pathNameSrc.Compare(pathName);
				isExists = samePath;
				if (isExists)
				{
					break;
				}
			}
			return isExists;
		}

		/// <summary>
		/// Drops every matching entry without consulting AllowRemove. An unknown device ends up
		/// with an empty array.
		/// </summary>
		public void Remove(string deviceId, string pathName, bool syncToserver = true)
		{
			JArray arrr = MyFavorites.ContainsKey(deviceId) ? MyFavorites[deviceId] : null;
			JArray arrDel = new JArray();
			if (arrr != null)
			{
				foreach (JToken src in arrr)
				{
					if (!src.ToString().Compare(pathName))
					{
						arrDel.Add(src);
					}
				}
			}
			MyFavorites[deviceId] = arrDel;
			IsDirty = true;
			if (syncToserver)
			{
				SyncToServer(true);
			}
		}

		/// <summary>
		/// Unlike the single-path overload, an entry is dropped only if AllowRemove allows it. This
		/// overload always pushes to the server.
		/// </summary>
		public void Remove(string deviceId, string[] pathNames)
		{
			JArray arrr = MyFavorites.ContainsKey(deviceId) ? MyFavorites[deviceId] : null;
			JArray arrDel = new JArray();
			if (arrr != null)
			{
				foreach (JToken src in arrr)
				{
					string pathNameSrc = src.ToString();
					bool needReject = false;
					foreach (string pathName in pathNames)
					{
						needReject = (pathName.Compare(pathNameSrc) && AllowRemove(pathName));
						if (needReject)
						{
							break;
						}
					}
					if (!needReject)
					{
						arrDel.Add(src);
					}
				}
			}
			MyFavorites[deviceId] = arrDel;
			IsDirty = true;
			SyncToServer(true);
		}

		/// <summary>
		/// Every entry matching oldName becomes newName in the same position, and other entries
		/// keep their order.
		/// </summary>
		public void Replace(string deviceId, string oldName, string newName, bool syncToServer = true)
		{
			JArray arrr = MyFavorites.ContainsKey(deviceId) ? MyFavorites[deviceId] : null;
			JArray arrDel = new JArray();
			if (arrr != null)
			{
				foreach (JToken src in arrr)
				{
					if (src.ToString().Compare(oldName))
					{
						arrDel.Add(JToken.FromObject(newName));
					}
					else
					{
						arrDel.Add(src);
					}
				}
			}
			MyFavorites[deviceId] = arrDel;
			IsDirty = true;
			if (syncToServer)
			{
				SyncToServer(true);
			}
		}

		/// <summary>
		/// Returns null for empty input. If "data" is missing, it returns an empty object. Because
		/// the result is created before parsing, an exception yields a partly filled object rather
		/// than null. my_favorites holds a JSON array inside a string, so it is parsed a second
		/// time. is_update defaults to 1 when absent.
		/// </summary>
		public AirMyFavorite Convert(string json)
		{
			AirMyFavorite favorite = null;
			try
			{
				if (json.IsNotEmpty())
				{
					favorite = new AirMyFavorite();
					JObject jr = json.ToJObject();
					JObject jr2 = jr.GetValue<JObject>("data");
					if (jr2 != null)
					{
						long lastmod = jr2.GetValue<long>("last_modify");
						int isupdate = jr2.Contains("is_update") ? jr2.GetValue<int>("is_update") : 1;
						// Entries without a device id or a pathnames array are skipped.
						JArray lst = jr2.GetValue<string>("my_favorites").ToJArray();
						if (lst != null)
						{
							for (int pos = 0; pos < lst.Count; pos++)
							{
								JObject jobj = lst[pos] as JObject;
								string deviceId = jobj.GetValue<string>("device_id");
								JArray arrVal = jobj.GetValue<JArray>("pathnames");
								if (deviceId.IsNotEmpty() && arrVal != null)
								{
									favorite.MyFavorites[deviceId] = arrVal;
								}
							}
						}
						favorite.DefaultFavorites = jr2.GetValue<JArray>("default_favorites");
						favorite.AllowDeleteFavorites = jr2.GetValue<JArray>("allow_delete");
						favorite.LastModify = lastmod;
						favorite.IsUpdate = (isupdate == 1);
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex.ToString(), new object[]
				{
					Locale.Instance["OL_880"]
				});
			}
			return favorite;
		}

		public Dictionary<string, JArray> MyFavorites
		{
			get
			{
				if (_myFavorites == null)
				{
					_myFavorites = new Dictionary<string, JArray>();
				}
				return _myFavorites;
			}
			set
			{
				_myFavorites = value;
			}
		}

		/// <summary>
		/// my_favorites is stored as the string from ToString, matching what Convert expects.
		/// LastModify is only taken from lastModify when isUpdate is true.
		/// </summary>
		public void Save(bool isUpdate, long lastModify)
		{
			JObject jobjval = new JObject
			{
				new JProperty("my_favorites", ToString()),
				new JProperty("last_modify", lastModify),
				new JProperty("is_update", isUpdate ? 1 : 0),
				new JProperty("allow_delete", AllowDeleteFavorites),
				new JProperty("default_favorites", DefaultFavorites)
			};
			JObject jobj = new JObject
			{
				new JProperty("data", jobjval)
			};
			IsUpdate = isUpdate;
			if (isUpdate)
			{
				LastModify = lastModify;
			}
			AirConfig.Shares.SetMyFavorites(_airUser.AccountId, jobj.ToString(Formatting.None));
			AirConfig.Shares.SaveSetting(false);
		}

		/// <summary>
		/// Local data is applied first, then the server pull runs on a background thread and may
		/// overwrite it if the server's copy is newer.
		/// </summary>
		public void Load()
		{
			string result = AirConfig.Shares.GetMyFavorites(_airUser.AccountId);
			AirMyFavorite obj = Convert(result);
			if (obj != null)
			{
				MyFavorites = obj.MyFavorites;
				LastModify = obj.LastModify;
				IsUpdate = obj.IsUpdate;
				AllowDeleteFavorites = obj.AllowDeleteFavorites;
				DefaultFavorites = obj.DefaultFavorites;
			}
			BeginSyncFromServer();
		}

		/// <summary>
		/// Hides object.ToString and serializes the map as a compact array of {device_id,
		/// pathnames} objects. An empty map gives "[]".
		/// </summary>
		public new string ToString()
		{
			JArray arrr = new JArray();
			if (MyFavorites.Count > 0)
			{
				JObject jobj = null;
				foreach (KeyValuePair<string, JArray> item in MyFavorites)
				{
					JObject jobj2 = new JObject
					{
						new JProperty("device_id", item.Key),
						new JProperty("pathnames", item.Value)
					};
					jobj = jobj2;
					arrr.Add(jobj);
				}
			}
			return arrr.ToString(Formatting.None, new JsonConverter[0]);
		}

		private void SyncFromServerWorker()
		{
			SyncFromServer();
		}

		/// <summary>
		/// Posts the encrypted account id, serialized favorites and device type. The dirty flag is
		/// cleared only when "result" is 1 and "data" is present. The state is then saved with
		/// isUpdate true and the server's last_modify, so later pulls compare against the server's
		/// own timestamp.
		/// </summary>
		private void SyncToServerWorker()
		{
			JObject jobj = new JObject
			{
				{
					"account_id",
					_airUser.AccountId
				},
				{
					"pathnames",
					ToString()
				},
				{
					"device_type",
					AirHelper.Device_Type
				}
			};
			byte[] param = AirHelper.GetEncryptArrayForParamQ(jobj.ToString(Formatting.None), AirCommon.Get_New_Key);
			ExecuteResult result = WebHelper.Share.PostData(AirSetting.UrlUpdateFavorites, param, 20, 1, true, false);
			if (result.Code == ResultCode.Success)
			{
				JObject jr = result.ToString().ToJObject();
				if (jr != null && jr.GetValue<int>("result") == 1)
				{
					JObject jr2 = jr.GetValue<JObject>("data");
					if (jr2 != null)
					{
						long modify = jr2.GetValue<long>("last_modify");
						IsDirty = false;
						Save(true, modify);
					}
				}
			}
		}
	}
}
