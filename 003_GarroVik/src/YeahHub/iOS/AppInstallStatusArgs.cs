/*
 * Converts an app download-and-install status record to and from JSON through the
 * quameVik.CoreFoundation JSON types. Each record carries device and app identifiers plus two
 * lists of attempt entries: AppLoadArgs for downloads and AppInstallArgs for installs. ToJson
 * writes the scalar fields and both lists, keeping at most ten entries per list, and returns an
 * empty string if anything throws. Reload, which the string constructor calls, reads the same keys
 * back, overwriting only the fields that are present and not JSON null, and always rebuilds both
 * lists. When the text does not parse to an object, Reload instead fills in a fresh identity.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace GarroVik.YeahHub.iOS
{
    /// <summary>
    /// The scalar fields map one-to-one to JSON keys of the same name, and the load and install
    /// lists map to arrays of small objects.
    /// </summary>
    public class AppInstallStatusArgs
    {
        /// <summary>
        /// AppVer, FilePath and Insert are plain properties that neither ToJson nor Reload reads or
        /// writes, so they never survive a JSON round trip.
        /// </summary>
        private string _AppVer;

        private string _FilePath;

        private string _guid;

        private string _ver;

        private string _phoneType;

        private string _osver;

        private string _sn;

        private string _idfa;

        private int _type;

        /// <summary>
        /// loadcenter and source start at -2 rather than 0, and keep that value unless Reload finds
        /// the key with a non-null value.
        /// </summary>
        private int _loadcenter = -2;

        private long _appleid;

        private long _loadid;

        private int _source = -2;

        private List<AppLoadArgs> _load;

        private List<AppInstallArgs> _install;

        /// <summary>
        /// Defaults to true on both constructors, because Reload never touches it.
        /// </summary>
        private bool _Insert = true;

        public bool Insert
        {
            get
            {
                return _Insert;
            }
            set
            {
                _Insert = value;
            }
        }

        public string AppVer
        {
            get
            {
                return _AppVer;
            }
            set
            {
                _AppVer = value;
            }
        }

        public string FilePath
        {
            get
            {
                return _FilePath;
            }
            set
            {
                _FilePath = value;
            }
        }

        /// <summary>
        /// All state comes from Reload, so guid, ver and idfa stay null when the JSON parses but
        /// omits those keys; they are generated only when parsing returns null.
        /// </summary>
        public AppInstallStatusArgs(string strJson)
        {
            Reload(strJson);
        }

        /// <summary>
        /// Sets a new random guid, the four-part executing-assembly version and the value from
        /// GetMacAddress; type stays 0 here, while Reload's parse-failure path sets it to 5.
        /// </summary>
        public AppInstallStatusArgs()
        {
            _guid = Guid.NewGuid().ToString();
            _ver = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
            _idfa = quameVik.CoreFoundation.Common.GetMacAddress();
        }

        public string guid
        {
            get
            {
                return _guid;
            }
            set
            {
                _guid = value;
            }
        }

        public string ver
        {
            get
            {
                return _ver;
            }
            set
            {
                _ver = value;
            }
        }

        public string phoneType
        {
            get
            {
                return _phoneType;
            }
            set
            {
                _phoneType = value;
            }
        }

        public string osver
        {
            get
            {
                return _osver;
            }
            set
            {
                _osver = value;
            }
        }

        public string sn
        {
            get
            {
                return _sn;
            }
            set
            {
                _sn = value;
            }
        }

        public string idfa
        {
            get
            {
                return _idfa;
            }
            set
            {
                _idfa = value;
            }
        }

        public int type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        public int loadcenter
        {
            get
            {
                return _loadcenter;
            }
            set
            {
                _loadcenter = value;
            }
        }

        public long appleid
        {
            get
            {
                return _appleid;
            }
            set
            {
                _appleid = value;
            }
        }

        public long loadid
        {
            get
            {
                return _loadid;
            }
            set
            {
                _loadid = value;
            }
        }

        public int source
        {
            get
            {
                return _source;
            }
            set
            {
                _source = value;
            }
        }

        /// <summary>
        /// The getter creates an empty list on first read, including after null was assigned
        /// through the setter, so callers can Add to load without a null check.
        /// </summary>
        public List<AppLoadArgs> load
        {
            get
            {
                if (_load == null)
                {
                    _load = new List<AppLoadArgs>();
                }
                return _load;
            }
            set
            {
                _load = value;
            }
        }

        /// <summary>
        /// Same lazy creation as load: reading install after install = null yields a new empty
        /// list.
        /// </summary>
        public List<AppInstallArgs> install
        {
            get
            {
                if (_install == null)
                {
                    _install = new List<AppInstallArgs>();
                }
                return _install;
            }
            set
            {
                _install = value;
            }
        }

        /// <summary>
        /// Builds the JSON object key by key, so key order in the output follows the Add calls,
        /// then serializes it with JsonParser.SaveString.
        /// </summary>
        public string ToJson()
        {
            // Stays empty if any step throws, so callers see "" rather than an exception.
            string result = "";
            try
            {
                quameVik.CoreFoundation.JsonObject jsonObject = new quameVik.CoreFoundation.JsonObject();
                jsonObject.Add("guid", _guid);
                jsonObject.Add("ver", _ver);
                jsonObject.Add("phoneType", _phoneType);
                jsonObject.Add("osver", _osver);
                jsonObject.Add("sn", _sn);
                jsonObject.Add("idfa", _idfa);
                jsonObject.Add("type", _type);
                jsonObject.Add("loadcenter", _loadcenter);
                jsonObject.Add("appleid", _appleid);
                jsonObject.Add("loadid", _loadid);
                jsonObject.Add("source", _source);
                quameVik.CoreFoundation.JsonArray jsonArray = new quameVik.CoreFoundation.JsonArray();
                // Each AppLoadArgs becomes an object with code, source, msg, time, ip, md5, size
                // and sp; the install entries below use the same keys minus md5 and sp.
                if (load != null && load.Count >= 0)
                {
                    foreach (AppLoadArgs item in load)
                    {
                        quameVik.CoreFoundation.JsonObject jsonObject2 = new quameVik.CoreFoundation.JsonObject();
                        jsonObject2.Add("code", item.code);
                        jsonObject2.Add("source", item.source);
                        jsonObject2.Add("msg", item.msg);
                        jsonObject2.Add("time", item.time);
                        jsonObject2.Add("ip", item.ip);
                        jsonObject2.Add("md5", item.md5);
                        jsonObject2.Add("size", item.size);
                        jsonObject2.Add("sp", item.sp);
                        jsonArray.Add(jsonObject2);
                    }
                    // Trimming removes index 1 repeatedly, so the first entry and the newest nine
                    // survive. For example, 13 entries give 3 removals and keep entries 0 and 4
                    // through 12, which makes 10.
                    if (jsonArray.Count > 10)
                    {
                        for (int excessLoads = jsonArray.Count - 10, i = 0; i < excessLoads; i++)
                        {
                            jsonArray.RemoveAt(1);
                        }
                    }
                }
                jsonObject.Add("load", jsonArray);
                // A new array is needed here because the load array is already attached to the
                // object under "load"; clearing and reusing it would alter that entry.
                jsonArray = new quameVik.CoreFoundation.JsonArray();
                if (install != null && install.Count >= 0)
                {
                    foreach (AppInstallArgs item2 in install)
                    {
                        quameVik.CoreFoundation.JsonObject jsonObject3 = new quameVik.CoreFoundation.JsonObject();
                        jsonObject3.Add("code", item2.code);
                        jsonObject3.Add("source", item2.source);
                        jsonObject3.Add("msg", item2.msg);
                        jsonObject3.Add("time", item2.time);
                        jsonObject3.Add("ip", item2.ip);
                        jsonObject3.Add("size", item2.size);
                        jsonArray.Add(jsonObject3);
                    }
                    // Same cap as for load: entry 0 plus the last nine, with the trim applied only
                    // to the JSON copy while the install list itself keeps every entry.
                    if (jsonArray.Count > 10)
                    {
                        for (int excessInstalls = jsonArray.Count - 10, j = 0; j < excessInstalls; j++)
                        {
                            jsonArray.RemoveAt(1);
                        }
                    }
                }
                jsonObject.Add("install", jsonArray);
                result = quameVik.CoreFoundation.JsonParser.SaveString(jsonObject);
            }
            catch (Exception ex)
            {
                // The exception text is logged with the tag "570", and the method still returns
                // the empty result.
                quameVik.CoreFoundation.Common.LogException(ex.ToString(), "570");
            }
            return result;
        }

        /// <summary>
        /// Unlike the constructor, a Reload on an existing instance keeps any scalar field whose
        /// key is absent or JSON null, while load and install are always replaced.
        /// </summary>
        public void Reload(string strJson)
        {
            quameVik.CoreFoundation.JsonObject jsonObject = quameVik.CoreFoundation.JsonParser.ParseString(strJson);
            // A null parse result gets the same defaults as the parameterless constructor plus
            // type 5, and returns before touching the lists, so their previous contents stay.
            if (jsonObject == null)
            {
                _guid = Guid.NewGuid().ToString();
                _ver = Assembly.GetExecutingAssembly().GetName().Version.ToString(4);
                _type = 5;
                _idfa = quameVik.CoreFoundation.Common.GetMacAddress();
                return;
            }
            // Each key is read only when present and not JsonNull; a present value must be a
            // JsonString, because any other kind makes the as-cast yield null and the .Value
            // access throw.
            if (jsonObject.ContainsKey("guid") && !(jsonObject["guid"] is quameVik.CoreFoundation.JsonNull))
            {
                _guid = (jsonObject["guid"] as quameVik.CoreFoundation.JsonString).Value;
            }
            if (jsonObject.ContainsKey("ver") && !(jsonObject["ver"] is quameVik.CoreFoundation.JsonNull))
            {
                _ver = (jsonObject["ver"] as quameVik.CoreFoundation.JsonString).Value;
            }
            if (jsonObject.ContainsKey("phoneType") && !(jsonObject["phoneType"] is quameVik.CoreFoundation.JsonNull))
            {
                _phoneType = (jsonObject["phoneType"] as quameVik.CoreFoundation.JsonString).Value;
            }
            if (jsonObject.ContainsKey("osver") && !(jsonObject["osver"] is quameVik.CoreFoundation.JsonNull))
            {
                _osver = (jsonObject["osver"] as quameVik.CoreFoundation.JsonString).Value;
            }
            if (jsonObject.ContainsKey("sn") && !(jsonObject["sn"] is quameVik.CoreFoundation.JsonNull))
            {
                _sn = (jsonObject["sn"] as quameVik.CoreFoundation.JsonString).Value;
            }
            if (jsonObject.ContainsKey("idfa") && !(jsonObject["idfa"] is quameVik.CoreFoundation.JsonNull))
            {
                _idfa = (jsonObject["idfa"] as quameVik.CoreFoundation.JsonString).Value;
            }
            // Numeric keys must hold JsonNumber values, which are cast to int, or to long for
            // appleid and loadid, before being stored.
            if (jsonObject.ContainsKey("type") && !(jsonObject["type"] is quameVik.CoreFoundation.JsonNull))
            {
                _type = (int)(jsonObject["type"] as quameVik.CoreFoundation.JsonNumber).Value;
            }
            if (jsonObject.ContainsKey("loadcenter") && !(jsonObject["loadcenter"] is quameVik.CoreFoundation.JsonNull))
            {
                _loadcenter = (int)(jsonObject["loadcenter"] as quameVik.CoreFoundation.JsonNumber).Value;
            }
            if (jsonObject.ContainsKey("appleid") && !(jsonObject["appleid"] is quameVik.CoreFoundation.JsonNull))
            {
                _appleid = (long)(jsonObject["appleid"] as quameVik.CoreFoundation.JsonNumber).Value;
            }
            if (jsonObject.ContainsKey("loadid") && !(jsonObject["loadid"] is quameVik.CoreFoundation.JsonNull))
            {
                _loadid = (long)(jsonObject["loadid"] as quameVik.CoreFoundation.JsonNumber).Value;
            }
            if (jsonObject.ContainsKey("source") && !(jsonObject["source"] is quameVik.CoreFoundation.JsonNull))
            {
                _source = (int)(jsonObject["source"] as quameVik.CoreFoundation.JsonNumber).Value;
            }
            // The list is replaced before the key is checked, so a missing or null "load" leaves
            // an empty list rather than the old entries.
            _load = new List<AppLoadArgs>();
            if (jsonObject.ContainsKey("load") && !(jsonObject["load"] is quameVik.CoreFoundation.JsonNull))
            {
                // "load" must be an array when present, and the foreach cast requires every
                // element to be an object.
                quameVik.CoreFoundation.JsonArray jsonArray = jsonObject["load"] as quameVik.CoreFoundation.JsonArray;
                if (jsonArray.Count > 0)
                {
                    // Each element starts as a fresh AppLoadArgs, and keys missing from it keep
                    // that type's defaults.
                    foreach (quameVik.CoreFoundation.JsonObject item in jsonArray)
                    {
                        AppLoadArgs appLoadArgs = new AppLoadArgs();
                        if (item.ContainsKey("code") && !(item["code"] is quameVik.CoreFoundation.JsonNull))
                        {
                            appLoadArgs.code = (int)(item["code"] as quameVik.CoreFoundation.JsonNumber).Value;
                        }
                        if (item.ContainsKey("source") && !(item["source"] is quameVik.CoreFoundation.JsonNull))
                        {
                            appLoadArgs.source = (int)(item["source"] as quameVik.CoreFoundation.JsonNumber).Value;
                        }
                        if (item.ContainsKey("msg") && !(item["msg"] is quameVik.CoreFoundation.JsonNull))
                        {
                            appLoadArgs.msg = (item["msg"] as quameVik.CoreFoundation.JsonString).Value;
                        }
                        if (item.ContainsKey("time") && !(item["time"] is quameVik.CoreFoundation.JsonNull))
                        {
                            appLoadArgs.time = (item["time"] as quameVik.CoreFoundation.JsonString).Value;
                        }
                        if (item.ContainsKey("ip") && !(item["ip"] is quameVik.CoreFoundation.JsonNull))
                        {
                            appLoadArgs.ip = (item["ip"] as quameVik.CoreFoundation.JsonString).Value;
                        }
                        if (item.ContainsKey("md5") && !(item["md5"] is quameVik.CoreFoundation.JsonNull))
                        {
                            appLoadArgs.md5 = (item["md5"] as quameVik.CoreFoundation.JsonString).Value;
                        }
                        if (item.ContainsKey("size") && !(item["size"] is quameVik.CoreFoundation.JsonNull))
                        {
                            appLoadArgs.size = (int)(item["size"] as quameVik.CoreFoundation.JsonNumber).Value;
                        }
                        if (item.ContainsKey("sp") && !(item["sp"] is quameVik.CoreFoundation.JsonNull))
                        {
                            appLoadArgs.sp = (int)(item["sp"] as quameVik.CoreFoundation.JsonNumber).Value;
                        }
                        _load.Add(appLoadArgs);
                    }
                }
            }
            // Replaced up front like _load, so the early returns below still leave an empty
            // install list.
            _install = new List<AppInstallArgs>();
            if (!jsonObject.ContainsKey("install") || jsonObject["install"] is quameVik.CoreFoundation.JsonNull)
            {
                return;
            }
            quameVik.CoreFoundation.JsonArray jsonArray2 = jsonObject["install"] as quameVik.CoreFoundation.JsonArray;
            // An empty array returns with no entries, and from here on "install" must be an array
            // of objects, as "load" must be above.
            if (jsonArray2.Count <= 0)
            {
                return;
            }
            foreach (quameVik.CoreFoundation.JsonObject item2 in jsonArray2)
            {
                // The fields parsed here match the install keys that ToJson writes: code, source,
                // msg, time, ip and size.
                AppInstallArgs appInstallArgs = new AppInstallArgs();
                if (item2.ContainsKey("code") && !(item2["code"] is quameVik.CoreFoundation.JsonNull))
                {
                    appInstallArgs.code = (int)(item2["code"] as quameVik.CoreFoundation.JsonNumber).Value;
                }
                if (item2.ContainsKey("source") && !(item2["source"] is quameVik.CoreFoundation.JsonNull))
                {
                    appInstallArgs.source = (int)(item2["source"] as quameVik.CoreFoundation.JsonNumber).Value;
                }
                if (item2.ContainsKey("msg") && !(item2["msg"] is quameVik.CoreFoundation.JsonNull))
                {
                    appInstallArgs.msg = (item2["msg"] as quameVik.CoreFoundation.JsonString).Value;
                }
                if (item2.ContainsKey("time") && !(item2["time"] is quameVik.CoreFoundation.JsonNull))
                {
                    appInstallArgs.time = (item2["time"] as quameVik.CoreFoundation.JsonString).Value;
                }
                if (item2.ContainsKey("ip") && !(item2["ip"] is quameVik.CoreFoundation.JsonNull))
                {
                    appInstallArgs.ip = (item2["ip"] as quameVik.CoreFoundation.JsonString).Value;
                }
                if (item2.ContainsKey("size") && !(item2["size"] is quameVik.CoreFoundation.JsonNull))
                {
                    appInstallArgs.size = (int)(item2["size"] as quameVik.CoreFoundation.JsonNumber).Value;
                }
                _install.Add(appInstallArgs);
            }
        }
    }
}
