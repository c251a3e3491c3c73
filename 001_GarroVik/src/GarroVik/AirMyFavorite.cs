/*
 * Holds one account's favorite paths in memory, keyed by device id, along with two lists from the
 * server: default paths and default paths that may still be deleted. GetInstance hands out a
 * shared instance and replaces it when the account id changes. Load restores the saved JSON from
 * AirConfig and then starts a background pull from the server. Insert, Remove and Replace change
 * the dictionary under the shared lock, set IsDirty and usually call SyncToServer, which saves
 * locally and then posts the whole set on a worker thread. Save and Convert use the same JSON
 * shape, so Load can read back what Save writes.
 */
using System;
using System.Collections.Generic;
using System.Text;
using SeldeVia;
using System.Threading;
using GarroVik;
using Newtonsoft.Json.Linq;
using System.Web;
using AppKit;

namespace GarroVik
{
    public class AirMyFavorite
    {
        /// <summary>
        /// _instance and _user are static, so every instance reads the same account, including the
        /// account-less copies that Convert builds.
        /// </summary>
        private static AirMyFavorite _instance = null;
        /// <summary>
        /// Static lock that guards MyFavorites between callers and the sync worker threads; the
        /// live instance and any parsed copies share it.
        /// </summary>
        private static object _locker = new object();
        private static AirUser _user = null;
        /// <summary>
        /// Maps a device id to a JSON array of path strings; a device with no entry gets a deep
        /// copy of DefaultFavorites the first time GetFavorites reads it.
        /// </summary>
        private Dictionary<string, JArray> _myFavorites;
        private JArray _DefaultFavorites;
        private JArray _AllowDeleteFavorites;
        /// <summary>
        /// Server timestamp of the data held; SyncFromServer only accepts server data whose
        /// LastModify is greater than this.
        /// </summary>
        public long LastModify { get; set; }
        /// <summary>
        /// Mirrors the Update flag that Save writes: true after a save confirmed by the server,
        /// false after a local-only save.
        /// </summary>
        public bool IsUpdate { get; set; }
        /// <summary>
        /// Set after a pull whose body code is 1, even when the server data was not newer and
        /// nothing changed.
        /// </summary>
        public bool IsSyncFromServer { get; set; } = false;
        /// <summary>
        /// While true, SyncFromServer will not overwrite local edits; a successful SyncToServer
        /// reply clears it.
        /// </summary>
        public bool IsDirty { get; set; } = false; //记录本次执行是否修改过收藏夹数据

        public JArray DefaultFavorites
        {
            get
            {
                // Lazily creates an empty array, so callers can enumerate or DeepClone it even
                // after Dispose or after Convert assigned null from a reply missing the key.
                if (_DefaultFavorites == null)
                {
                    _DefaultFavorites = new JArray();
                }
                return _DefaultFavorites;
            }
            set
            {
                _DefaultFavorites = value;
            }
        }

        public JArray AllowDeleteFavorites
        {
            get
            {
                if (_AllowDeleteFavorites == null)
                {
                    _AllowDeleteFavorites = new JArray();
                }

                return _AllowDeleteFavorites;
            }
            set
            {
                _AllowDeleteFavorites = value;
            }
        }

        /// <summary>
        /// If the cached account differs from user's, the old instance is disposed (clearing
        /// _instance and _user) and a fresh one is built from user. For example, cached account A
        /// and user B give a new instance for B. With the same account, or with user null, an
        /// existing instance is returned unchanged.
        /// </summary>
        public static AirMyFavorite GetInstance(AirUser user)
        {
            if (_user != null && user != null && !_user.AccountId.Compare(user.AccountId))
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
        /// Returns the current shared instance, or null before GetInstance or after Dispose; it
        /// never creates one.
        /// </summary>
        public static AirMyFavorite Instance
        {
            get
            {
                if (_instance == null)
                {
                    return null;
                }
                else
                {
                    return _instance;
                }
            }
        }

        /// <summary>
        /// Stores a clone of user as the static _user, so later changes to the caller's object do
        /// not alter the account this store reads.
        /// </summary>
        public AirMyFavorite(AirUser user)
        {
            _myFavorites = new Dictionary<string, JArray>();
            _user = user.Clone();
        }

        /// <summary>
        /// Used by Convert; it leaves the static _user untouched, so parsing data never switches
        /// the account.
        /// </summary>
        public AirMyFavorite()
        {
            _myFavorites = new Dictionary<string, JArray>();
        }

        /// <summary>
        /// Clears this instance's data and resets the static singleton and account, so the next
        /// GetInstance builds a new instance.
        /// </summary>
        public void Dispose()
        {
            if (_myFavorites != null)
            {
                _myFavorites.Clear();
                _myFavorites = null;
            }
            _instance = null;
            _user = null;
            _DefaultFavorites = null;
            _AllowDeleteFavorites = null;
        }

        /// <summary>
        /// Runs SyncFromServer on a named ThreadManager worker so that Load does not wait on the
        /// network.
        /// </summary>
        private void syncFromServerThread()
        {
            ThreadManager.Shares.Start("SyncFromServer", delegate ()
            {
                this.SyncFromServer();

            });
        }

        //由于要根据文件是否允许删除判断,所以此方法必须优先调用 
        public void SyncFromServer()
        {
            // Wraps the account id in JSON, encrypts it with AirHelper and places the result in
            // the UrlGetFavorites template.
            JObject objParam = new JObject();
            objParam.Add("accountId", _user.AccountId);
            string key = AirHelper.GetEncryptString(objParam.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_New_Key);

            string url = string.Format(AirSetting.UrlGetFavorites, key);
            ExecuteResult result = WebHelper.Share.GetString(url);
            // Code 1 on the result means the request itself succeeded; the body's own code must
            // also be 1 before the data is parsed.
            if (result.Code == 1)
            {
                JObject obj = result.ToString().ToJObject();
                if (obj != null && obj.GetValue<int>("code") == 1)
                {
                    AirMyFavorite fav = this.Convert(result.ToString());
                    lock (_locker)
                    {
                        // Server data replaces local data only if it is newer and no local edit is
                        // waiting. Example: local LastModify 100, server 120, IsDirty false, so
                        // the lists are replaced and saved with Update=1 and stamp 120. With
                        // IsDirty true, the server copy is ignored.
                        if (fav != null && fav.LastModify > LastModify && !this.IsDirty)
                        {
                            this.MyFavorites = fav.MyFavorites;
                            this.AllowDeleteFavorites = fav.AllowDeleteFavorites;
                            this.DefaultFavorites = fav.DefaultFavorites;
                            this.LastModify = fav.LastModify;
                            IsUpdate = true;
                            this.Save(true, this.LastModify);

                        }
                    }
                    IsSyncFromServer = true;
                }
            }
        }

        /// <summary>
        /// 判断指定的文件是否允许删除用于删除逻辑中
        /// </summary>
        /// <param name="pathName"></param>
        /// <returns></returns>
        public bool AllowRemove(string pathName)
        {
            // A path that is not in DefaultFavorites can always be removed; a default path can be
            // removed only if it is also in AllowDeleteFavorites. Example: defaults [A,B] and
            // allow-delete [B] give A false, B true and C true.
            bool result = false;
            if (IsDefaultFavorites(pathName))
            {
                if (AllowDeleteFavorites != null && AllowDeleteFavorites.Count > 0)
                {
                    foreach (var item in AllowDeleteFavorites)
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

        /// <summary>
        /// 判断是否是默认收藏夹
        /// </summary>
        /// <param name="pathName"></param>
        /// <returns></returns>
        public bool IsDefaultFavorites(string pathName)
        {
            // Linear scan; an empty default list makes every path non-default.
            bool isDefault = false;
            if (DefaultFavorites != null && DefaultFavorites.Count > 0)
            {
                foreach (var item in DefaultFavorites)
                {
                    if (item.ToString().Compare(pathName))
                    {
                        isDefault = true;
                        break;
                    }
                }
            }
            return isDefault;
        }

        /// <summary>
        /// Saves first with Update=0 and the current time as the stamp; the in-memory LastModify
        /// stays as it was, because Save only sets it when isUpdate is true. The favorites string
        /// is built here on the calling thread, so the worker posts that snapshot.
        /// </summary>
        public void SyncToServer(bool syncToLocal = true)
        {
            if (syncToLocal)
            {
                this.Save(false, DateTimeHelper.CurrentUnixMilliseconds);
            }

            // Keeps the account reference so that a reply arriving after an account switch can be
            // recognized below.
            var user = _user;
            string favorites = this.ToString();
            ThreadStart start = delegate ()
            {
                JObject objParam = new JObject();
                objParam.Add("accountId", user.AccountId);
                objParam.Add("favorites", favorites);
                objParam.Add("device_type", AirHelper.Device_Type);
                byte[] bArray = AirHelper.GetEncryptArrayForParamQ(objParam.ToString(Newtonsoft.Json.Formatting.None), AirCommon.Get_New_Key);

                ExecuteResult result = WebHelper.Share.PostData(AirSetting.UrlUpdateFavorites, bArray);
                if (result.Code == 1)
                {
                    objParam = result.ToString().ToJObject();
                    if (objParam != null && objParam.GetValue<int>("code") == 1)
                    {
                        var data = objParam.GetValue<JObject>("data");
                        // ReferenceEquals fails once Dispose or GetInstance has replaced _user, so
                        // a late reply for the previous account is not saved under the new one.
                        if (data != null && ReferenceEquals(_user, user))
                        {
                            var lastmodify = data.GetValue<long>("LastModify");
                            // Clears IsDirty and saves with Update=1 and the server's stamp, so
                            // later pulls compare against the server's LastModify.
                            this.IsDirty = false;
                            this.Save(true, lastmodify);
                        }
                    }
                }
            };
            ThreadManager.Shares.Start("SyncToServer", start);
        }

        /// <summary>
        /// 获取收藏的路径内容
        /// </summary>
        /// <returns></returns>
        /// <param name="deviceId">DeviceId.</param>
        /// <param name="allowSync"></param>
        public List<string> GetFavorites(string deviceId, bool allowSync = false)
        {
            // Returns the paths as a fresh list of strings; an exception is logged and whatever
            // was collected so far is returned, possibly an empty list.
            List<string> list = new List<string>();
            try
            {
                if (allowSync)
                {
                    // With allowSync, the pull runs synchronously on the calling thread before the
                    // read.
                    this.SyncFromServer();
                }

                lock (_locker)
                {
                    JArray favor = MyFavorites.ContainsKey(deviceId) ? MyFavorites[deviceId] : null;
                    // The first read for an unknown device stores a deep copy of the defaults, so
                    // later edits to that device leave DefaultFavorites unchanged; this write does
                    // not set IsDirty and does not sync.
                    if (favor == null)
                    {
                        MyFavorites[deviceId] = DefaultFavorites.DeepClone() as JArray;
                        favor = MyFavorites[deviceId];
                    }

                    if (favor != null)
                    {
                        foreach (JToken item in favor)
                        {
                            list.Add(item.ToString());
                        }
                    }
                }
            }
            catch (Exception ex) { Log.Warning(ex.ToString(), string.Format("GetFavorites->{0}", deviceId)); }

            return list;
        }

        /// <summary>
        /// 添加一组收藏地址
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="pathNames"></param>
        /// <param name="syncToServer"></param>
        public void Insert(string deviceId, string[] pathNames, bool syncToServer = true)
        {
            // Appends each path not already present for the device, starting an empty array for a
            // new device rather than a copy of the defaults. Example: existing [A] with paths
            // [A,B] gives [A,B].
            lock (_locker)
            {
                JArray favor = MyFavorites.ContainsKey(deviceId) ? MyFavorites[deviceId] : null;
                bool exist = false;
                foreach (var pathName in pathNames)
                {
                    if (favor != null)
                    {
                        foreach (var item in favor)
                        {
                            exist = item.ToString().Compare(pathName);
                            if (exist)
                            {
                                break;
                            }
                        }
                    }
                    if (!exist)
                    {
                        if (favor == null)
                        {
                            favor = new JArray();
                        }
                        favor.Add(JToken.FromObject(pathName));
                    }
                }

                // Stored back even when the array was already in the map, which is how a newly
                // created array for a new device gets kept.
                MyFavorites[deviceId] = favor;

                this.IsDirty = true;
            }

            // With false, the change stays in memory with IsDirty set until a later SyncToServer.
            if (syncToServer)
            {
                this.SyncToServer();
            }
        }

        /// <summary>
        /// 添加收藏地址
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="pathName"></param>
        /// <param name="syncToServer"></param>
        public void Insert(string deviceId, string pathName, bool syncToServer = true)
        {
            // Same duplicate check as the array overload, applied to one path; a path already
            // present leaves the list unchanged but still sets IsDirty and syncs.
            lock (_locker)
            {
                JArray favor = MyFavorites.ContainsKey(deviceId) ? MyFavorites[deviceId] : null;
                bool exist = false;
                if (favor != null)
                {
                    foreach (var item in favor)
                    {
                        exist = item.ToString().Compare(pathName);
                        if (exist)
                        {
                            break;
                        }
                    }
                }
                if (!exist)
                {
                    if (favor == null)
                    {
                        favor = new JArray();
                    }
                    favor.Add(JToken.FromObject(pathName));
                }
                MyFavorites[deviceId] = favor;

                this.IsDirty = true;
            }

            if (syncToServer)
            {
                this.SyncToServer();
            }
        }

        /// <summary>
        /// Goes through GetFavorites, so asking about an unknown device also seeds that device with
        /// the defaults.
        /// </summary>
        public bool Exists(string deviceId, string pathName)
        {
            bool exist = false;
            var list = GetFavorites(deviceId);
            foreach (var item in list)
            {
                if (((JToken)item).ToString().Compare(pathName))
                {
                    exist = true;
                    break;
                }
            }
            return exist;
        }

        /// <summary>
        /// 删除收藏地址
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="pathName"></param>
        /// <param name="syncToserver"></param>
        public void Remove(string deviceId, string pathName, bool syncToserver = true)
        {
            // Rebuilds the list without any entry matching pathName; unlike the array overload, it
            // does not consult AllowRemove. An unknown device ends up with an empty array.
            lock (_locker)
            {
                JArray favor = MyFavorites.ContainsKey(deviceId) ? MyFavorites[deviceId] : null;
                JArray values = new JArray();
                if (favor != null)
                {
                    foreach (JToken item in favor)
                    {
                        if (!item.ToString().Compare(pathName))
                        {
                            values.Add(item);
                        }
                    }
                }
                MyFavorites[deviceId] = values;

                this.IsDirty = true;
            }

            if (syncToserver)
            {
                this.SyncToServer();
            }
        }

        /// <summary>
        /// 删除多个收藏地址
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="pathNames"></param>
        public void Remove(string deviceId, string[] pathNames)
        {
            // Drops an entry only if it matches one of pathNames and AllowRemove allows it.
            // Example: list [A,B,C], pathNames [A,C], and A a default not in allow-delete, so the
            // result is [A,B]. This overload always syncs.
            lock (_locker)
            {
                JArray favor = MyFavorites.ContainsKey(deviceId) ? MyFavorites[deviceId] : null;
                JArray values = new JArray();
                if (favor != null)
                {
                    foreach (JToken item in favor)
                    {
                        string tmp = item.ToString();
                        bool exist = false;
                        foreach (var pathName in pathNames)
                        {
                            exist = pathName.Compare(tmp) && this.AllowRemove(pathName);
                            if (exist)
                            {
                                break;
                            }
                        }
                        if (!exist)
                        {
                            values.Add(item);
                        }
                    }
                }
                MyFavorites[deviceId] = values;
                this.IsDirty = true;
            }
            this.SyncToServer();
        }

        /// <summary>
        /// 修改指定设备收藏文件名字
        /// </summary>
        /// <param name="deviceId"></param>
        /// <param name="oldName"></param>
        /// <param name="newName"></param>
        public void Replace(string deviceId, string oldName, string newName, bool syncToServer = true)
        {
            // Rebuilds the list in the same order, putting newName wherever an entry matches
            // oldName; an existing entry equal to newName is not merged.
            lock (_locker)
            {
                JArray favor = MyFavorites.ContainsKey(deviceId) ? MyFavorites[deviceId] : null;
                JArray values = new JArray();
                if (favor != null)
                {
                    foreach (JToken item in favor)
                    {
                        if (item.ToString().Compare(oldName))
                        {
                            values.Add(JToken.FromObject(newName));
                        }
                        else
                        {
                            values.Add(item);
                        }
                    }
                }
                MyFavorites[deviceId] = values;

                this.IsDirty = true;
            }

            if (syncToServer)
            {
                this.SyncToServer();
            }
        }

        /// <summary>
        /// Parses the shape written by Save or returned by the server: data.Favorite is a string
        /// that holds an array of {deviceid, favorites} objects, so it is parsed a second time. A
        /// missing Update counts as 1. Returns null for empty input; without a data object it
        /// returns an empty instance; an exception is logged and the partly filled object is
        /// returned.
        /// </summary>
        public AirMyFavorite Convert(string json)
        {
            AirMyFavorite obj = null;
            try
            {
                if (json.IsNotEmpty())
                {
                    obj = new AirMyFavorite();
                    var objValue = json.ToJObject().GetValue<JObject>("data");
                    if (objValue != null)
                    {
                        var lastModify = objValue.GetValue<long>("LastModify");
                        var update = objValue.Contains("Update") ? objValue.GetValue<int>("Update") : 1;
                        var favor = objValue.GetValue<string>("Favorite").ToJArray();
                        if (favor != null)
                        {
                            for (var i = 0; i < favor.Count; i++)
                            {
                                var favObj = favor[i] as JObject;
                                var deviceid = favObj.GetValue<string>("deviceid");
                                var values = favObj.GetValue<JArray>("favorites");
                                // Entries without a device id or a favorites array are skipped.
                                if (deviceid.IsNotEmpty() && values != null)
                                {
                                    obj.MyFavorites[deviceid] = values;
                                }
                            }
                        }
                        // A missing key assigns null here; the property getters later turn that
                        // into an empty array.
                        obj.DefaultFavorites = objValue.GetValue<JArray>("DefaultFavorites");
                        obj.AllowDeleteFavorites = objValue.GetValue<JArray>("AllowDeleteFavorites");
                        obj.LastModify = lastModify;
                        obj.IsUpdate = update == 1;
                    }
                }
            }
            catch (Exception ex) { Log.Warning(ex.ToString(), "AirMyFavorite.Convert"); }
            return obj;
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
        /// Writes the favorites string, stamp, update flag and both server lists under a data key
        /// for the current account, then persists the settings. LastModify in memory changes only
        /// when isUpdate is true, so a local save keeps the server stamp used by SyncFromServer.
        /// </summary>
        public void Save(bool isUpdate, long lastModify)
        {
            var obj = new JObject()
                      {
                        { "Favorite", this.ToString() },
                        { "LastModify", lastModify },
                        { "Update", isUpdate ? 1 : 0 },
                        { "AllowDeleteFavorites", this.AllowDeleteFavorites },
                        { "DefaultFavorites", this.DefaultFavorites }
                      };
            var save = new JObject
                        {
                            { "data", obj }
                        };
            IsUpdate = isUpdate;
            if (isUpdate)
            {
                LastModify = lastModify;
            }

            AirConfig.Share.SetMyFavorites(_user.AccountId, save.ToString(Newtonsoft.Json.Formatting.None));
            AirConfig.Share.SaveSetting(false);
        }

        /// <summary>
        /// Restores the saved state for the current account, then always starts a background pull;
        /// an empty saved value makes Convert return null and leaves the current state as it is.
        /// </summary>
        public void Load()
        {
            var json = AirConfig.Share.GetMyFavorites(_user.AccountId);
            var obj = Convert(json);
            if (obj != null)
            {
                this.MyFavorites = obj.MyFavorites;
                this.LastModify = obj.LastModify;
                this.IsUpdate = obj.IsUpdate;
                this.AllowDeleteFavorites = obj.AllowDeleteFavorites;
                this.DefaultFavorites = obj.DefaultFavorites;
            }

            syncFromServerThread();
        }

        /// <summary>
        /// Declared with new, so it runs only through an AirMyFavorite reference. It builds a
        /// compact array with one {deviceid, favorites} object per device, or [] when the map is
        /// empty. Example: d1 → ["/a"] gives [{"deviceid":"d1","favorites":["/a"]}].
        /// </summary>
        public new string ToString()
        {
            JArray objParam = new JArray();
            lock (_locker)
            {
                if (MyFavorites.Count > 0)
                {
                    JObject obj = null;
                    foreach (KeyValuePair<string, JArray> keyValuePair in MyFavorites)
                    {
                        obj = new JObject();
                        obj.Add("deviceid", keyValuePair.Key);
                        obj.Add("favorites", keyValuePair.Value);
                        objParam.Add(obj);
                    }
                }
            }
            return objParam.ToString(Newtonsoft.Json.Formatting.None);
        }
    }
}
