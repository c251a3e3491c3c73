/*
 * Keeps a single shared store for phone notifications and a per-account app blacklist in a SQLite
 * file under the document folder. Building the instance creates the file with DBInfo, AirNotify
 * and Blacklist tables when it is absent, opens a shared connection and raises the stored version
 * when it is below 0.9. Notification text fields and blacklist ids and titles pass through
 * Common.EncryptDES with one key on write and Common.DecryptDES on read, and dates are stored as
 * whole seconds since DateTime.MinValue. Reads, deletes and version work use the shared
 * connection, while InsertNotify and both UpdateBlacklist overloads open and close their own. A
 * background thread fetches the blacklist from the server, rewrites the state 0 rows and then
 * refreshes AirConfig.Shares.AppBlacklist from the local table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using GarroVik;
using quameVik.CoreFoundation;
using Mono.Data.Sqlite;
using SqlClass = SeldeVia.SqlClass;

namespace quameVik.Android
{
    /// <summary>
    /// Reach it through Instance or GetInstance, since the constructor is private.
    /// </summary>
    public class AirNotifyDB : IDisposable
    {
        /// <summary>
        /// Stays null until the first call to GetInstance builds the object.
        /// </summary>
        private static AirNotifyDB instance = null;

        /// <summary>
        /// Guards only the creation of the instance; none of the database methods take this lock.
        /// </summary>
        private static readonly object locker = new object();

        /// <summary>
        /// Reload tests for this exact path to decide whether CreateDB must build a new file before
        /// the shared connection opens.
        /// </summary>
        private readonly string mAirNotifyDbFile = Path.Combine(Folder.DocumentFolder, "AirNotify.db");

        /// <summary>
        /// 数据加密密钥
        /// </summary>
        private readonly string mDesKey = "KEY_HERE";

        /// <summary>
        ///     当前数据库链接
        /// </summary>
        private SqliteConnection mConn;

        /// <summary>
        ///     当前数据库版本
        /// </summary>
        private Version mDbVersion;

        #region 初始化方法

        /// <summary>
        /// Holds the thread running _getBlacklistFromServer, so a second download is not started
        /// while one is still alive.
        /// </summary>
        private Thread _thdGetBlacklist;

        /// <summary>
        /// mDbVersion is set first because Reload calls CreateDB and Check_DBVersion, and both read
        /// it; the folder check comes before Reload so the database file can be created inside it.
        /// </summary>
        private AirNotifyDB()
        {
            mDbVersion = new Version("0.9");
            Folder.CheckFolder(Folder.DocumentFolder);
            Reload();
        }

        /// <summary>
        /// Same result as GetInstance, so the lazy creation also happens on first use of this
        /// property.
        /// </summary>
        public static AirNotifyDB Instance { get { return GetInstance(); } }

        /// <summary>
        ///     获取AirNotifyDB唯一实例
        /// </summary>
        /// <returns>AirNotifyDB唯一实例</returns>
        public static AirNotifyDB GetInstance()
        {
            // The outer check skips the lock once the instance exists, and the inner check stops a
            // second thread that also saw null from building another instance.
            if (instance == null)
            {
                lock (locker)
                {
                    if (instance == null)
                        instance = new AirNotifyDB();
                }
            }
            return instance;
        }

        #endregion

        #region IDisposable 成员

        /// <summary>
        ///     系统资源释放
        /// </summary>
        public void Dispose()
        {
            // Closes only the shared connection, and any error while closing is ignored; the
            // per-call connections opened by the insert and update methods are closed inside those
            // methods.
            try
            {
                if (mConn != null && mConn.State == ConnectionState.Open)
                    mConn.Close();
            }
            catch
            {
            }
        }

        #endregion

        #region 数据库初始化

        /// <summary>
        /// If DBInfo is missing it is created empty, so the version read that follows falls back to
        /// the 0.9 default in Get_DBInfo_Version.
        /// </summary>
        private void Check_DBVersion()
        {
            if (!Check_DBInfo_Exist())
            {
                CreateTable_DBInfo(mConn);
            }

            // 检查数据库版本与本程序的版本是否匹配
            var v = Get_DBInfo_Version();
            // Only a lower stored version is rewritten: with "0.8" stored, CompareTo gives a
            // negative result and the row becomes "0.9", while "0.9" or "1.0" is left as it is.
            if (v.CompareTo(mDbVersion) < 0)
            {
                Update_DBInfo_Version(mDbVersion);
            }
        }

        /// <summary>
        ///     重新加载数据库
        /// </summary>
        public bool Reload()
        {
            // Returns false whenever any step throws, including a version string in DBInfo that
            // Version cannot parse.
            var ret = false;
            try
            {
                // CreateDB opens and closes its own connection, so the tables and the version row
                // already exist before the shared connection is opened below.
                if (!File.Exists(mAirNotifyDbFile))
                {
                    CreateDB(mAirNotifyDbFile);
                }

                // The old connection is closed before it is replaced, so repeated reloads do not
                // leave it open.
                if (mConn != null && mConn.State == ConnectionState.Open)
                    mConn.Close();

                mConn = SqlClass.CreateConnectionFromFile(mAirNotifyDbFile);
                Check_DBVersion();
                ret = true;
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// The drop runs first, so calling this on an existing database removes every stored DBInfo
        /// row; keystate holds the numeric value of a DBInfoKey.
        /// </summary>
        private bool CreateTable_DBInfo(SqliteConnection conn)
        {
            var sql = @"
Drop Table IF Exists [DBInfo];
CREATE TABLE [DBInfo] ( 
[keystate] INTEGER,
[value] TEXT
);
";

            try
            {
                string err = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref err);
                return string.IsNullOrEmpty(err);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Drops any existing blacklist, so CreateDB starts with an empty table; State separates
        /// kinds of rows, with 0 used for the list synced from the server.
        /// </summary>
        private bool CreateTable_Blacklist(SqliteConnection conn)
        {
            var sql = @"
 Drop Table IF Exists [Blacklist];
 CREATE TABLE [Blacklist](
 [ROWID] INTEGER PRIMARY KEY AUTOINCREMENT
,[AccID] TEXT
,[ApkID] TEXT
,[Title] TEXT
,[State] INTEGER
)";
            try
            {
                string err = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref err);
                return string.IsNullOrEmpty(err);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// ROWID is declared as the autoincrement key, and its value becomes the PID of a
        /// notification and the id that DeleteNotify matches.
        /// </summary>
        private bool CreateTable_AirNotify(SqliteConnection conn)
        {
            var sql = @"
 Drop Table IF Exists [AirNotify];
 CREATE TABLE AirNotify(
 [ROWID] INTEGER PRIMARY KEY AUTOINCREMENT
,[ApkID] TEXT
,[Title] TEXT
,[Content] TEXT
,[MsgID] TEXT
,[MsgDate] INTEGER
,[MsgFrom] TEXT
,[PType] TEXT
,[AppInfo] TEXT
,[IsRead] INTEGER
)";
            try
            {
                string err = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref err);
                return string.IsNullOrEmpty(err);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The &amp;&amp; chain stops creating tables after the first one that fails, but the
        /// version row is still attempted; the connection is closed in finally whether or not
        /// anything throws.
        /// </summary>
        private bool CreateDB(string path)
        {
            var ret = true;
            var conn = SqlClass.CreateConnectionFromFile(path);
            try
            {
                ret = ret && CreateTable_DBInfo(conn);
                ret = ret && CreateTable_AirNotify(conn);
                ret = ret && CreateTable_Blacklist(conn);

                // Goes through the new local connection because the shared connection is not open
                // yet while the file is being built.
                Insert_DBInfo_Version(mDbVersion, conn);
            }
            catch
            {
                ret = false;
            }
            finally
            {
                conn.Close();
            }
            return ret;
        }

        /// <summary>
        ///     检查是否存在DBInfo表
        /// </summary>
        /// <returns>表存在返回true,反之返回false</returns>
        private bool Check_DBInfo_Exist()
        {
            // sqlite_master lists every schema object, so the query yields a row only when a table
            // named DBInfo exists.
            var err = string.Empty;
            var sql = @"
SELECT 
  name 
FROM 
  [sqlite_master] 
WHERE 
  type = 'table' AND 
  name = 'DBInfo' ;";

            return SqlClass.CheckExistData(sql, mConn, ref err);
        }

        /// <summary>
        ///     获取当前数据库使用的版本
        /// </summary>
        /// <returns>返回当前数据库使用的版本</returns>
        private Version Get_DBInfo_Version()
        {
            // The default "0.9" is used when no version row exists; a stored "1.2" becomes Version
            // 1.2, and text that does not parse throws out of this method.
            var ver = new Version("0.9");
            var sver = Get_DBInfo(DBInfoKey.key_Version);
            if (sver.Length > 0)
            {
                ver = new Version(sver);
            }
            return ver;
        }

        /// <summary>
        /// key.ToString("d") gives the enum's underlying number as text, so a member with value 1
        /// becomes "1" and then keystate=1; only the first matching row is read, and an empty
        /// string is returned on no row or any error.
        /// </summary>
        public string Get_DBInfo(DBInfoKey key)
        {
            var value = string.Empty;
            try
            {
                var sql = string.Format("Select value from [DBInfo] where keystate={0};",
                    Convert.ToInt32(key.ToString("d")));
                DataTable dt = SqlClass.ExecuteSQL(sql, mConn);
                if ((dt != null) && (dt.Rows.Count > 0))
                {
                    value = dt.Rows[0][0].ToString();
                }
            }
            catch
            {
            }

            return value;
        }

        private bool Insert_DBInfo_Version(Version ver, SqliteConnection conn)
        {
            // ToString(2) keeps only major and minor, so Version 0.9 is stored as "0.9".
            return Insert_DBInfo(DBInfoKey.key_Version, ver.ToString(2), conn);
        }

        private bool Insert_DBInfo(DBInfoKey key, string value, SqliteConnection conn)
        {
            var ret = false;
            // A null connection falls back to the shared one; CreateDB passes its own because the
            // shared connection is not open at that point.
            if (conn == null)
                conn = mConn;

            try
            {
                var err = string.Empty;
                // The key goes in as a number and the value as quoted text.
                const string insertf = "INSERT INTO [DBInfo](keystate,value) VALUES({0},'{1}')";
                var insert = string.Format(insertf, Convert.ToInt32(key.ToString("d")), value);

                SqlClass.ExecuteNoneQuery(insert, conn, null, null, ref err);
                // Success means ExecuteNoneQuery left no error text, not that a row count was
                // checked.
                ret = (err.Length == 0 ? true : false);
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        /// Writes major.minor, the same form Insert_DBInfo_Version uses, so later Version parsing
        /// of the row reads both alike.
        /// </summary>
        private bool Update_DBInfo_Version(Version ver)
        {
            return Update_DBInfo(DBInfoKey.key_Version, ver.ToString(2));
        }

        /// <summary>
        /// Changes only rows that already hold this key, and returns true when the statement
        /// reports no error, even if no row matched.
        /// </summary>
        private bool Update_DBInfo(DBInfoKey key, string value)
        {
            var ret = false;
            try
            {
                var err = string.Empty;
                const string updatef = "UPDATE [DBInfo] SET  value= '{0}' where keystate= {1}";
                var update = string.Format(updatef, value,
                    Convert.ToInt32(key.ToString("d")));

                SqlClass.ExecuteNoneQuery(update, mConn, null, null, ref err);
                ret = (err.Length == 0 ? true : false);
            }
            catch
            {
            }
            return ret;
        }

        #endregion

        #region 操作通知

        /// <summary>
        /// Doubles each single quote so the text can sit inside a quoted SQL literal, for example
        /// it's becomes it''s; null turns into an empty string.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return (value ?? string.Empty).Replace("'", "''");
        }

        /// <summary>
        ///     插入一条通知
        /// </summary>
        /// <param name="info">通知任务实体</param>
        /// <returns>是否成功</returns>
        public bool InsertNotify(AirNotify info)
        {
            // The column list and the value list are built in step, each item led by a comma, and
            // TrimStart(',') removes the leading comma from both so they line up one to one.
            var err = string.Empty;
            const string insertf = "insert into [AirNotify]({0}) values({1});\r\n";
            var sb = new StringBuilder(100);
            var sb1 = new StringBuilder(100);
            var insert = string.Empty;
            // Uses its own connection, which is closed and disposed after the insert whatever the
            // outcome.
            var conn = SqlClass.CreateConnectionFromFile(mAirNotifyDbFile);
            try
            {
                sb.Length = 0;
                sb1.Length = 0;
                sb.Append(",ApkID");
                // ApkID, Title, Content and AppInfo are stored encrypted, whereas MsgID, MsgFrom
                // and PType are stored as plain escaped text.
                sb1.Append(",'" + Common.EncryptDES(info.ApkID, mDesKey, mDesKey) + "'");
                sb.Append(",Title");
                sb1.Append(",'" + Common.EncryptDES(info.Title, mDesKey, mDesKey) + "'");
                sb.Append(",Content");
                sb1.Append(",'" + Common.EncryptDES(info.Content, mDesKey, mDesKey) + "'");
                sb.Append(",MsgID");
                sb1.Append(",'" + EscapeSql(info.MsgID) + "'");
                sb.Append(",MsgDate");
                // The seconds count is written as quoted text, and SQLite's INTEGER affinity
                // stores it in MsgDate as a number, so the ORDER BY on MsgDate sorts numerically.
                sb1.Append(",'" + GetNumberTime(info.Date) + "'");
                sb.Append(",MsgFrom");
                sb1.Append(",'" + EscapeSql(info.Device.DeviceID) + "'");
                sb.Append(",PType");
                sb1.Append(",'" + EscapeSql(info.PType) + "'");
                sb.Append(",AppInfo");
                sb1.Append(",'" + Common.EncryptDES(info.AppInfo.ToString(), mDesKey, mDesKey) + "'");
                sb.Append(",IsRead");
                // New notifications always start unread.
                sb1.Append(",0");

                insert += string.Format(insertf, (sb.ToString()).TrimStart(','), (sb1.ToString()).TrimStart(','));
                var i = SqlClass.ExecuteNoneQuery(insert, conn, null, null, ref err);
                // PID is filled in only when the insert reports affected rows.
                if (i > 0)
                {
                    info.PID = GetLastInsertNotifyId(info.Title, info.Content);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.StackTrace, "AirNotifyDB.InsertNotify");
            }
            // The connection is closed and disposed only when it is still open.
            if (conn != null)
            {
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                    conn = null;
                }
            }

            sb = null;
            sb1 = null;

            // An exception logged above does not touch err, so the result reflects only the error
            // text returned by the execute call.
            return (err.Length == 0 ? true : false);
        }

        /// <summary>
        ///     获取最后一条新插入的记录的ID
        /// </summary>
        /// <returns>最后一条新插入的记录的ID</returns>
        private string GetLastInsertNotifyId(string title, string content)
        {
            // Title and content are encrypted the same way InsertNotify stored them so they
            // compare against the stored text; if several rows match, the one with the latest
            // MsgDate wins, and an empty string is returned when none match.
            var id = string.Empty;

            var sql = "SELECT ROWID FROM [AirNotify] where Title='{0}' and Content='{1}' order by MsgDate desc limit 1;";
            sql = string.Format(sql, Common.EncryptDES(title, mDesKey, mDesKey), Common.EncryptDES(content, mDesKey, mDesKey));
            DataTable dt = SqlClass.ExecuteSQL(sql, mConn);
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                id = Common.GetValue(dt.Rows[0]["ROWID"], string.Empty);
            }
            return id;
        }

        /// <summary>
        ///     根据通知编号删除通知
        /// </summary>
        /// <param name="strId">通知编号</param>
        /// <returns>是否成功</returns>
        public bool DeleteNotify(string strId)
        {
            // The id is bound as the @id parameter instead of being placed in the SQL text; true
            // means no error text, even if no row had that ROWID.
            var ret = false;
            try
            {
                var err = string.Empty;
                const string deleteA = "DELETE FROM [AirNotify] where ROWID=@id;";

                var delete = string.Empty;
                delete += deleteA;
                SqlClass.ExecuteNoneQuery(delete, mConn, new SqliteParameter[] { new SqliteParameter("@id", strId) }, null, ref err);
                return (err.Length == 0 ? true : false);
            }
            catch
            {
            }
            return ret;
        }

        /// <summary>
        ///     从本地获得应用黑名单
        /// </summary>
        /// <param name="state">状态</param>
        /// <returns>从本地获得应用黑名单</returns>
        public Dictionary<string, AirNotify> GetBlacklistFromLocal(string accID, int state)
        {
            // Returns decrypted entries for one account and exactly one state, keyed by package
            // id. Rows whose stored ApkID is empty are skipped, and when two rows decrypt to the
            // same id the first row read is kept. The state is passed on to each AirNotify.
            var ret = new Dictionary<string, AirNotify>();
            try
            {
                string sql = @"SELECT * FROM [Blacklist] Where AccID = '{0}' And (State = {1});";
                string sql2 = string.Format(sql, accID.Replace("'", "''"), state);
                DataTable dt = SqlClass.ExecuteSQL(sql2, mConn);
                if ((dt != null) && (dt.Rows.Count > 0))
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        var apkID = Common.GetValue(dr["ApkID"], string.Empty);
                        var title = Common.GetValue(dr["Title"], string.Empty);
                        var lstate = Common.GetValue(dr["State"], 0);
                        if (!string.IsNullOrEmpty(apkID))
                        {
                            apkID = Common.DecryptDES(apkID, mDesKey, mDesKey);
                            title = Common.DecryptDES(title, mDesKey, mDesKey);
                            var item = new AirNotify(apkID, title, null, true, lstate);
                            if (!ret.ContainsKey(apkID))
                                ret.Add(apkID, item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "AirNotifyDB.GetBlacklistFromLocal");
            }
            return ret;
        }

        /// <summary>
        ///     从本地获得应用黑名单
        /// </summary>
        /// <returns>从本地获得应用黑名单</returns>
        public Dictionary<string, AirNotify> GetBlacklistFromLocal(string accID)
        {
            // Same as the overload above, but it reads both state 0 and state 1 rows and builds
            // each AirNotify without a state value; the server sync assigns its result to
            // AirConfig.Shares.AppBlacklist.
            var ret = new Dictionary<string, AirNotify>();
            try
            {
                var sql = @"SELECT * FROM [Blacklist] Where AccID = '{0}' And (State = 0 Or State = 1);";
                var sql2 = string.Format(sql, accID.Replace("'", "''"));
                var dt = SqlClass.ExecuteSQL(sql2, mConn);
                if ((dt != null) && (dt.Rows.Count > 0))
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        var apkID = Common.GetValue(dr["ApkID"], string.Empty);
                        var title = Common.GetValue(dr["Title"], string.Empty);
                        if (!string.IsNullOrEmpty(apkID))
                        {
                            apkID = Common.DecryptDES(apkID, mDesKey, mDesKey);
                            title = Common.DecryptDES(title, mDesKey, mDesKey);
                            var item = new AirNotify(apkID, title, null, true);
                            if (!ret.ContainsKey(apkID))
                                ret.Add(apkID, item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "AirNotifyDB.GetBlacklistFromLocal");
            }
            return ret;
        }

        /// <summary>
        ///     清空该设备下的通知
        /// </summary>
        /// <param name="deviceId">设备编号</param>
        /// <returns>是否成功</returns>
        public bool RemoveAll(string deviceId)
        {
            // Returns true only when at least one row was deleted, so a device with no stored
            // notifications gives false.
            var ret = false;
            try
            {
                var sql = string.Format("DELETE FROM [AirNotify] Where MsgFrom ='{0}';", EscapeSql(deviceId));
                var count = SqlClass.ExecuteNoneQuery(sql, mConn);
                ret = (count > 0);
            }
            catch (Exception)
            {
            }
            return ret;
        }

        /// <summary>
        /// A finished thread reference is dropped first; a new download starts only when none is
        /// running, and a call made during a running download is ignored along with its user. The
        /// thread is a background thread, so it does not keep the process alive.
        /// </summary>
        public void GetBlacklistFromServer(AirUser user)
        {
            if (_thdGetBlacklist != null && !_thdGetBlacklist.IsAlive) _thdGetBlacklist = null;

            if (_thdGetBlacklist == null)
            {
                _thdGetBlacklist = new Thread(() => { _getBlacklistFromServer(user); });
                _thdGetBlacklist.IsBackground = true;
                _thdGetBlacklist.Start();
            }
        }

        /// <summary>
        ///     从服务器获取黑名单并且保存到本地
        /// </summary>
        /// <param name="user">用户信息实体</param>
        private void _getBlacklistFromServer(AirUser user)
        {
            // The account id is wrapped in JSON, passed through AirHelper.GetEncryptString and
            // placed into the blacklist URL, then fetched with the user's session token. An empty
            // or failed response ends the method without touching the database.
            var dic = new Dictionary<string, AirNotify>();
            try
            {
                var url = string.Empty;
                var strResult = string.Empty;
                var query = string.Empty;
                var j = new JsonObject();
                j.Add("account_id", user.AccountId);
                query = AirHelper.GetEncryptString(JsonParser.SaveString(j));
                url = string.Format(GarroVik.AirSetting.UrlGetBlackList, query);
                strResult = WebHelper.Share.GetString(url, user.SessionToken).Value as string;

                var result = JsonParser.ParseString(strResult);
                if ((result == null) || (!result.ContainsKey("data")))
                    return;
                // The code check only applies when the response has a code field; a response
                // without one is accepted.
                if (result.ContainsKey("code") && result["code"].ToString() != "1")
                    return;
                var ary = result["data"] as JsonArray;
                if (ary.Count == 0)
                    return;

                // Entries lacking package_name or title are skipped, and a repeated package name
                // keeps its first title.
                foreach (JsonObject data in ary)
                {
                    if (data.ContainsKey("package_name") && data.ContainsKey("title"))
                    {
                        var apkID = data["package_name"].ToString();
                        var title = data["title"].ToString();
                        if (!dic.ContainsKey(apkID))
                            dic.Add(apkID, new AirNotify(apkID, title, null, true));
                    }
                }
                // The save replaces only the state 0 rows, and then the state 0 and 1 rows are
                // read back, so the shared blacklist also keeps any locally stored state 1
                // entries.
                GetInstance().UpdateBlacklist(dic.Values.ToList(), user.AccountId);
                AirConfig.Shares.AppBlacklist = GetInstance().GetBlacklistFromLocal(user.AccountId);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "AirSocket.GetBlackList");
            }
        }

        /// <summary>
        ///     更新本地黑名单
        /// </summary>
        /// <param name="blackList">新黑名单</param>
        /// <param name="state">状态</param>
        /// <returns>是否成功</returns>
        public bool UpdateBlacklist(List<AirNotify> blackList, string accid, int state)
        {
            // Deletes this account's rows for the given state and then inserts the whole list with
            // that state in one batch, leaving rows with other states untouched. For example,
            // state 1 with three items removes the old state 1 rows and writes three new ones.
            // Items with an empty ApkID are not written.
            var err = string.Empty;
            var conn = SqlClass.CreateConnectionFromFile(mAirNotifyDbFile);
            try
            {
                var count = 0;
                // 先清空
                var deleteTitle = @"delete from [Blacklist] where AccID = '{0}' And State = {1};" + "\r\n";
                deleteTitle = string.Format(deleteTitle, accid.Replace("'", "''"), state);
                count = SqlClass.ExecuteNoneQuery(deleteTitle, conn, null, null, ref err);

                // 添加
                if (blackList.Count > 0)
                {
                    var addTitle = @"insert into [Blacklist](AccID,ApkID,Title,State) values('{0}','{1}','{2}',{3});" +
                                   "\r\n";
                    var insert = string.Empty;
                    foreach (var data in blackList)
                    {
                        if (!string.IsNullOrEmpty(data.ApkID))
                        {
                            insert += string.Format(addTitle, accid.Replace("'", "''"),
                                Common.EncryptDES(data.ApkID, mDesKey, mDesKey).Replace("'", "''"),
                                Common.EncryptDES(data.Title, mDesKey, mDesKey).Replace("'", "''"),
                                state);
                        }
                    }
                    if (!string.IsNullOrEmpty(insert))
                    {
                        count = SqlClass.ExecuteNoneQuery(insert, conn, null, null, ref err);
                    }
                }
            }
            catch
            {
            }

            if (conn != null)
            {
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                    conn = null;
                }
            }

            return (err.Length == 0 ? true : false);
        }

        /// <summary>
        ///     更新应用黑名单
        /// </summary>
        /// <param name="blackList">应用黑名单</param>
        /// <returns>是否成功</returns>
        public bool UpdateBlacklist(List<AirNotify> blackList, string accid)
        {
            // Works like the overload above with the state fixed at 0, which is the state the
            // server sync writes; rows with any other state for the account stay in place.
            var err = string.Empty;
            var conn = SqlClass.CreateConnectionFromFile(mAirNotifyDbFile);
            try
            {
                int count = 0;
                // 先清空
                var deleteTitle = @"delete from [Blacklist] where AccID = '{0}' And State = 0;" + "\r\n";
                deleteTitle = string.Format(deleteTitle, accid.Replace("'", "''"));
                count = SqlClass.ExecuteNoneQuery(deleteTitle, conn, null, null, ref err);

                // 添加
                var addTitle = @"insert into [Blacklist](AccID,ApkID,Title,State) values('{0}','{1}','{2}',{3});" +
                               "\r\n";
                var insert = string.Empty;
                foreach (var data in blackList)
                {
                    if (!string.IsNullOrEmpty(data.ApkID))
                    {
                        insert += string.Format(addTitle, accid.Replace("'", "''"),
                            Common.EncryptDES(data.ApkID, mDesKey, mDesKey).Replace("'", "''"),
                            Common.EncryptDES(data.Title, mDesKey, mDesKey).Replace("'", "''"),
                            0);
                    }
                }
                count = SqlClass.ExecuteNoneQuery(insert, conn, null, null, ref err);
            }
            catch
            {
            }

            if (conn != null)
            {
                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                    conn.Dispose();
                    conn = null;
                }
            }

            return (err.Length == 0 ? true : false);
        }

        /// <summary>
        ///     获取通知
        /// </summary>
        /// <param name="device">设备</param>
        /// <returns>返回通知列表</returns>
        public List<AirNotify> GetNotify(AirDevice device)
        {
            // "WHERE 1=1" lets the device filter be appended with AND or left out; an empty
            // DeviceID returns notifications from every device, newest first.
            var ret = new List<AirNotify>();
            var sql = @"SELECT * FROM [AirNotify] {0} order by MsgDate desc;";
            var sb = new StringBuilder("WHERE 1=1 ");
            if (device.DeviceID.Length > 0)
                sb.Append(string.Format(" AND MsgFrom='{0}'", EscapeSql(device.DeviceID)));

            var dt = SqlClass.ExecuteSQL(string.Format(sql, sb.ToString()), mConn);
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                foreach (DataRow dr in dt.Rows)
                {
                    ret.Add(InitTaskFromDataRow(dr, device));
                }
            }
            return ret;
        }

        /// <summary>
        ///     根据数据行初始化通知任务
        /// </summary>
        /// <param name="dr">数据行</param>
        /// <param name="device">设备</param>
        /// <returns>通知任务实体</returns>
        private AirNotify InitTaskFromDataRow(DataRow dr, AirDevice device)
        {
            // Any error while reading a column ends the filling early, and the partly filled
            // object is still returned.
            var info = new AirNotify();
            try
            {
                info.PID = Common.GetValue(dr["ROWID"], "0");
                info.ApkID = Common.DecryptDES(Common.GetValue(dr["ApkID"], string.Empty), mDesKey, mDesKey);
                info.Title = Common.DecryptDES(Common.GetValue(dr["Title"], string.Empty), mDesKey, mDesKey);
                info.Content = Common.DecryptDES(Common.GetValue(dr["Content"], string.Empty), mDesKey, mDesKey);
                info.MsgID = Common.GetValue(dr["MsgID"], string.Empty);
                // Rows with a null MsgDate fall back to 0 seconds, which converts to
                // DateTime.MinValue.
                info.Date = GetNormalTime(Common.GetValue(dr["MsgDate"], 0L));

                var appInfo = Common.DecryptDES(Common.GetValue(dr["AppInfo"], string.Empty), mDesKey, mDesKey);
                if (!string.IsNullOrEmpty(appInfo))
                {
                    info.ConvertAppInfo(appInfo);
                }
                // The given device is used when present; only a null device makes one from the
                // stored MsgFrom id.
                info.Device = device ?? new AirDevice
                {
                    DeviceID = Common.GetValue(dr["MsgFrom"], string.Empty)
                };
                info.PType = Common.GetValue(dr["PType"], string.Empty);
            }
            catch
            {
            }

            return info;
        }

        /// <summary>
        ///     获取系统总秒数
        /// </summary>
        /// <param name="dt">日期</param>
        /// <returns>系统总秒数</returns>
        private long GetNumberTime(DateTime dt)
        {
            // Counts whole seconds since DateTime.MinValue, and the cast drops the fraction: a
            // time 90.7 seconds after MinValue gives 90.
            return (long) dt.Subtract(DateTime.MinValue).TotalSeconds;
        }

        /// <summary>
        ///     将系统总秒数转换成日期
        /// </summary>
        /// <param name="seconds">系统总秒数</param>
        /// <returns>日期</returns>
        private DateTime GetNormalTime(long seconds)
        {
            // Reverses GetNumberTime, so 90 gives back MinValue plus 90 seconds, and any fraction
            // of a second dropped on write is not restored.
            var initDate = DateTime.MinValue;
            return initDate.AddSeconds(seconds);
        }

        #endregion
    }
}
