/*
 * Keeps a local SQLite record of download tasks and app install states in one file under the
 * document folder's Caches directory, reached through a single lazily created shared instance.
 * Construction or Reload creates the file with its current schema when it is absent, then opens
 * the long-lived connection and walks the stored schema version forward through column-adding
 * steps to the version this class expects. Queries and updates build SQL text by formatting values
 * into templates, passing string values through SqlClass.ReplaceSqlStr, and map rows to
 * MultiThreadDownloadItemInfo or AppInstallStatusArgs objects. Times are stored as whole seconds
 * since DateTime.MinValue. Most statements share the one connection; Insert_Task and first-time
 * file creation open their own, and only the install-status insert and delete take the static
 * lock.
 */
namespace quameVik.CoreFoundation
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Text;

    using Mono.Data.Sqlite;
    using quameVik.CoreFoundation.Enum;
    using quameVik.CoreFoundation.Model;
    using System.ComponentModel;
    using System.Web;
    using SeldeVia;
    using SQLiteClass = SeldeVia.SqlClass;
    /// <summary>
    /// Singleton store for download tasks and install records; callers obtain it through
    /// GetInstance, and every method except Insert_Task and CreateCurrentDb runs on the shared
    /// m_myconnection.
    /// </summary>
    public class MultiThreadDownloadDB : IDisposable
    {
        // Fields
        private readonly int ExpireDays;
        /// <summary>
        /// Full path of the database file, DocumentFolder followed by \Caches\DownloadTask.db;
        /// Reload and Insert_Task both open connections from this path.
        /// </summary>
        private string m_DBFileName;
        /// <summary>
        /// Long-lived connection opened by Reload and closed by Dispose or by the next Reload; it
        /// stays null if Reload throws before assigning it.
        /// </summary>
        private SqliteConnection m_myconnection;
        /// <summary>
        /// Schema version this code expects; ProcessDBUpdate migrates any older stored version up
        /// to it and writes it back, and CreateCurrentDb stamps it into a new file.
        /// </summary>
        private Version m_nCurrentDBVersion;
        /// <summary>
        /// Static lock taken only by Insert_InstallStatus and Delete_InstallStatus; the
        /// download-table methods do not use it.
        /// </summary>
        private static object m_safeObj = new object();
        /// <summary>
        /// The one shared instance, created on the first GetInstance call.
        /// </summary>
        private static MultiThreadDownloadDB _instance = null;
        /// <summary>
        /// Guards creation of _instance so that concurrent first calls construct only one object.
        /// </summary>
        private static readonly object _lock = new object();

        // Methods
        static MultiThreadDownloadDB()
        {
        }

        /// <summary>
        /// Sets the 30-day expiry used by the overdue queries, fixes the file path and expected
        /// schema version, then calls Reload to create, open and migrate the database; because
        /// Reload swallows its exceptions, construction succeeds even when the database cannot be
        /// opened.
        /// </summary>
        private MultiThreadDownloadDB()
        {
            ExpireDays = 30;
            m_DBFileName = string.Format("{0}{1}", Folder.DocumentFolder, "\\Caches\\DownloadTask.db");
            m_nCurrentDBVersion = new Version("2.0.2");
            // Ensures DocumentFolder exists before Reload checks for the file and creates it.
            Folder.CheckFolder(Folder.DocumentFolder);
            Reload();
        }

        /// <summary>
        /// Closes the shared connection if it is open and ignores any error; the singleton itself
        /// stays in _instance, so a later Reload is what reopens the connection.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if ((this.m_myconnection != null) && (this.m_myconnection.State == ConnectionState.Open))
                {
                    this.m_myconnection.Close();
                }
            }
            catch
            {
            }
        }

        private void ProcessDBUpdate()
        {
            // A missing nKey=-1 row is taken to mean the DBInfo table may be absent; CREATE TABLE
            // IF NOT EXISTS leaves an existing table untouched.
            if (!this.IsDbVersionExist())
            {
                this.CreateTable_DBInfo(this.m_myconnection);
            }
            Version localDBVersion = this.Get_LocalDBVersion();
            // Version compares Major, Minor, Build and Revision in turn, and an unset Revision is
            // -1, so the three-part 2.0.2 sorts below 2.0.2.0.
            if (localDBVersion.CompareTo(this.m_nCurrentDBVersion) < 0)
            {
                // The column steps check the table definition before altering, so running several
                // of them on the same file does not add a column twice; the fourth step repeats
                // the columns of the first three and finds them already present.
                if (localDBVersion.CompareTo(new Version("1.0.6.7")) <= 0)
                {
                    this.UpdateDBVersion_20150105(this.m_myconnection);
                }
                if (localDBVersion.CompareTo(new Version("1.0.7.3")) <= 0)
                {
                    this.UpdateDBVersion_20150310(this.m_myconnection);
                }
                if (localDBVersion.CompareTo(new Version("1.0.7.4")) <= 0)
                {
                    this.UpdateDBVersion_20150520(this.m_myconnection);
                }
                if (localDBVersion.CompareTo(new Version("2.0.0.0")) <= 0)
                {
                    this.UpdateDBVersion_20151010(this.m_myconnection);
                }
                if (localDBVersion.CompareTo(new Version("2.0.1.1")) <= 0)
                {
                    this.UpdateDBVersion_20160421(this.m_myconnection);
                }
                // CREATE TABLE IF NOT EXISTS leaves an existing installStatus table as it is.
                if (localDBVersion.CompareTo(new Version("2.0.2")) <= 0)
                {
                    this.CreateTable_InstallStatus(this.m_myconnection);
                }
                // SetLocalDBVersion without a connection issues an UPDATE, so it changes only an
                // existing version row; its result is not checked.
                this.SetLocalDBVersion(this.m_nCurrentDBVersion);
            }
        }

        /// <summary>
        /// Creates the file with the full current schema when it does not exist, then replaces the
        /// shared connection and runs the migrations. Returns true only when every step completes
        /// without throwing; any exception, including one from parsing a malformed stored version,
        /// is swallowed and yields false.
        /// </summary>
        public bool Reload()
        {
            bool result = false;
            try
            {
                if (!File.Exists(this.m_DBFileName))
                {
                    // CreateCurrentDb uses and closes its own connection, and its result is not
                    // checked here; the open and migration below run either way.
                    this.CreateCurrentDb(this.m_DBFileName);
                }
                // Closing first lets Reload be called again on a live instance without leaving the
                // old connection open.
                if ((this.m_myconnection != null) && (this.m_myconnection.State == ConnectionState.Open))
                {
                    this.m_myconnection.Close();
                }
                this.m_myconnection = SQLiteClass.CreateConnectionFromFile(this.m_DBFileName);
                this.ProcessDBUpdate();
                result = true;
            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Double-checked locking: the outer null test skips the lock once the instance exists, and
        /// the inner test stops a thread that waited on the lock from constructing a second
        /// instance.
        /// </summary>
        public static MultiThreadDownloadDB GetInstance()
        {
            if (_instance == null)
            {
                lock (_lock)
                {
                    if (_instance == null)
                    {
                        _instance = new MultiThreadDownloadDB();
                    }

                }

            }
            return _instance;
        }

        /// <summary>
        /// Builds a new file on a separate connection: DBInfo, download and installStatus tables,
        /// the category rewrite step, then an INSERT OR REPLACE of the current version row. The
        /// &amp;&amp; chain skips the remaining steps after the first one that fails, but the
        /// version row is still written; an exception sets the result to false, and the connection
        /// is closed in every case.
        /// </summary>
        private bool CreateCurrentDb(string fileName)
        {
            bool result = true;
            SqliteConnection conn = SQLiteClass.CreateConnectionFromFile(fileName);
            try
            {
                result = result && this.CreateTable_DBInfo(conn);
                result = result && this.CreateTable_Download(conn);
                result = result && this.CreateTable_InstallStatus(conn);
                // Runs against the newly created, empty download table, so it changes no rows;
                // only its success feeds the result.
                result = result && this.UpdateDBVersion_20191016(conn);
                this.SetLocalDBVersion(this.m_nCurrentDBVersion, conn);
            }
            catch
            {
                result = false;
            }
            finally
            {
                conn.Close();
            }
            return result;
        }

        /// <summary>
        /// Full current download schema with taskID as the INTEGER PRIMARY KEY and every column NOT
        /// NULL; CREATE TABLE IF NOT EXISTS keeps an existing table. Success is judged by an empty
        /// errMsg from ExecuteNoneQuery, and an exception returns false.
        /// </summary>
        private bool CreateTable_Download(SqliteConnection conn)
        {
            // fileCreate, isDeleted, needCookie and IsRepair are TEXT columns holding '0' or '1';
            // GetTaskFromDataRow converts them with GetValue<long> and treats nonzero as true,
            // while filters such as isDeleted='0' compare them as text.
            string query = "CREATE TABLE IF NOT EXISTS `download` (\r\n\t`taskID`\tINTEGER NOT NULL,\r\n\t`resourceSize`\tINTEGER NOT NULL DEFAULT 0,\r\n\t`receiveSize`\tINTEGER NOT NULL DEFAULT 0,\r\n\t`class`\tINTEGER NOT NULL,\r\n\t`type`\tINTEGER NOT NULL,\r\n\t`status`\tINTEGER NOT NULL,\r\n\t`fileCreate`\tTEXT NOT NULL,\r\n\t`isDeleted`\tTEXT NOT NULL,\r\n\t`createTime`\tINTEGER NOT NULL,\r\n\t`modifyTime`\tINTEGER NOT NULL,\r\n\t`deleteTime`\tINTEGER NOT NULL,\r\n\t`completedTime`\tINTEGER NOT NULL,\r\n\t`updateTime`\tINTEGER NOT NULL,\r\n\t`sort`\tINTEGER NOT NULL,\r\n\t`name`\tTEXT NOT NULL,\r\n\t`folder`\tTEXT NOT NULL,\r\n\t`url`\tTEXT NOT NULL,\r\n\t`referenceUrl`\tTEXT NOT NULL,\r\n\t`sourceUrl`\tTEXT NOT NULL,\r\n\t`appleUrl`\tTEXT NOT NULL,\r\n\t`version`\tTEXT NOT NULL,\r\n\t`identifier`\tTEXT NOT NULL,\r\n\t`requirements`\tTEXT NOT NULL,\r\n\t`developer`\tTEXT NOT NULL,\r\n\t`description`\tTEXT NOT NULL,\r\n\t`urlId`\tTEXT NOT NULL,\r\n\t`loadId`\tTEXT NOT NULL,\r\n\t`category`\tTEXT NOT NULL,\r\n\t`source`\tINTEGER NOT NULL,\r\n\t`needCookie`\tTEXT NOT NULL,\r\n\t`uploadUrl`\tTEXT NOT NULL,\r\n\t`serverIP`\tTEXT NOT NULL,\r\n\t`averageSpeed`\tINTEGER NOT NULL,\r\n\t`AppleMetadata`\tTEXT NOT NULL,\r\n\t`AppleId`\tTEXT NOT NULL,\r\n\t`ItemId`\tTEXT NOT NULL,\r\n\t`Company`\tTEXT NOT NULL,\r\n\t`Price`\tTEXT NOT NULL,\r\n\t`Cookies`\tTEXT NOT NULL,\r\n\t`Jailbreak`\tTEXT NOT NULL,\r\n\t`IsRepair`\tTEXT NOT NULL,\r\n\t`VersionId`\tINTEGER NOT NULL,\r\n\tPRIMARY KEY(`taskID`)\r\n);";
            try
            {
                string errMsg = string.Empty;
                SQLiteClass.ExecuteNoneQuery(query, conn, null, null, ref errMsg);
                return string.IsNullOrEmpty(errMsg);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Install-status table keyed by guid with every column TEXT; same IF NOT EXISTS and errMsg
        /// rules as the download table.
        /// </summary>
        private bool CreateTable_InstallStatus(SqliteConnection conn)
        {
            string query = "CREATE TABLE IF NOT EXISTS `installStatus` (\r\n\t`guid`\tTEXT NOT NULL,\r\n\t`appleid`\tTEXT NOT NULL,\r\n\t`AppVer`\tTEXT NOT NULL,\r\n\t`type`\tTEXT NOT NULL,\r\n\t`FilePath`\tTEXT NOT NULL,\r\n\t`Source`\tTEXT NOT NULL,\r\n\tPRIMARY KEY(`guid`)\r\n);";


            try
            {
                string errMsg = string.Empty;
                SQLiteClass.ExecuteNoneQuery(query, conn, null, null, ref errMsg);
                return string.IsNullOrEmpty(errMsg);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Key-value table for settings such as the schema version; nKey is the primary key, so
        /// InsertDBInfo's INSERT OR REPLACE overwrites any existing value for a key.
        /// </summary>
        private bool CreateTable_DBInfo(SqliteConnection conn)
        {
            string query = @"CREATE TABLE IF NOT EXISTS `DBInfo` (
	`nKey`
	INTEGER NOT NULL,
	`strValue`
	TEXT NOT NULL,
	 PRIMARY KEY(`nKey`)
);";
            try
            {
                string errMsg = string.Empty;
                SQLiteClass.ExecuteNoneQuery(query, conn, null, null, ref errMsg);
                return string.IsNullOrEmpty(errMsg);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Rewrites rows that carry either of the two listed category values, or whose sort equals
        /// their taskID, to type 101, category GarroVikAppsCommend and sort 0. SQLite column names
        /// are case-insensitive, so Category and category name the same column.
        /// </summary>
        private bool UpdateDBVersion_20191016(SqliteConnection conn)
        {
            string query = "update download set type=101,category='GarroVikAppsCommend',sort=0 where Category='GarroVik应用推荐' or category='GarroVikReco' or sort=taskID;";
            try
            {
                string errorMsg = string.Empty;
                SQLiteClass.ExecuteNoneQuery(query, conn, null, null, ref errorMsg);
                return string.IsNullOrEmpty(errorMsg);
            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        /// Adds VersionId only when the stored table definition does not already mention it; with
        /// nothing to add it returns true without touching the database.
        /// </summary>
        private bool UpdateDBVersion_20160421(SqliteConnection conn)
        {
            string errMsg = "";
            // GetDBInfoValue returns the CREATE TABLE text from sqlite_master, and SQLite rewrites
            // that text on ALTER TABLE ADD COLUMN, so a column added by an earlier step is seen
            // here. The test is a case-sensitive substring search over the whole statement.
            if (!GetDBInfoValue("strValue").Contains("VersionId"))
            {
                // errMsg here accumulates SQL statements, not errors; its length decides whether
                // any ALTER is needed.
                errMsg += "alter table download add [VersionId] long;";
            }
            if (errMsg.Length == 0)
            {
                return true;
            }

            try
            {
                string errorMsg = string.Empty;
                SQLiteClass.ExecuteNoneQuery(errMsg, conn, null, null, ref errorMsg);
                return string.IsNullOrEmpty(errorMsg);
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Checks all four columns that earlier steps add one at a time and appends an ALTER for
        /// each one still missing, running them as one batch; e.g. a definition containing serverIP
        /// and averageSpeed but neither Jailbreak nor IsRepair produces two ALTER statements.
        /// </summary>
        private bool UpdateDBVersion_20151010(SqliteConnection conn)
        {
            string errMsg = "";
            string tableInfo = GetDBInfoValue("strValue");

            if (!tableInfo.Contains("serverIP"))
            {
                errMsg += "alter table download add [serverIP] TEXT;";
            }
            if (!tableInfo.Contains("averageSpeed"))
            {
                errMsg += "alter table download add [averageSpeed] long;";
            }
            if (!tableInfo.Contains("Jailbreak"))
            {
                errMsg += "alter table download add [Jailbreak] BOOL;";
            }
            if (!tableInfo.Contains("IsRepair"))
            {
                errMsg += "alter table download add [IsRepair] BOOL;";
            }
            if (errMsg.Length == 0)
            {
                return true;
            }

            try
            {
                string errorMsg = string.Empty;
                SQLiteClass.ExecuteNoneQuery(errMsg, conn, null, null, ref errorMsg);
                return string.IsNullOrEmpty(errorMsg);
            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        /// Adds IsRepair when the table text lacks it, following the same accumulate-then-execute
        /// pattern as the other column steps.
        /// </summary>
        private bool UpdateDBVersion_20150520(SqliteConnection conn)
        {
            string errMsg = "";

            if (!GetDBInfoValue("strValue").Contains("IsRepair"))
            {
                errMsg += "alter table download add [IsRepair] BOOL;";
            }

            if (errMsg.Length == 0)
            {
                return true;

            }
            try
            {
                string errorMsg = string.Empty;
                SQLiteClass.ExecuteNoneQuery(errMsg, conn, null, null, ref errorMsg);
                return string.IsNullOrEmpty(errorMsg);
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Adds Jailbreak when the table text lacks it; returns true without a statement when it is
        /// already there.
        /// </summary>
        private bool UpdateDBVersion_20150310(SqliteConnection conn)
        {
            string errMsg = "";

            if (!GetDBInfoValue("strValue").Contains("Jailbreak"))
            {
                errMsg += "alter table download add [Jailbreak] BOOL;";
            }
            if (errMsg.Length == 0)
            {
                return true;

            }
            try
            {
                string errorMsg = string.Empty;
                SQLiteClass.ExecuteNoneQuery(errMsg, conn, null, null, ref errorMsg);
                return string.IsNullOrEmpty(errorMsg);
            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        /// Adds serverIP and averageSpeed when missing; both ALTERs are concatenated and sent in
        /// one ExecuteNoneQuery call.
        /// </summary>
        private bool UpdateDBVersion_20150105(SqliteConnection conn)
        {
            string errMsg = "";
            string tableInfo = GetDBInfoValue("strValue");
            if (!tableInfo.Contains("serverIP"))
            {
                errMsg += "alter table download add [serverIP] TEXT;";

            }
            if (!tableInfo.Contains("averageSpeed"))
            {
                errMsg += "alter table download add [averageSpeed] long;";
            }
            if (errMsg.Length == 0)
            {
                return true;
            }
            try
            {
                string errorMsg = string.Empty;
                SQLiteClass.ExecuteNoneQuery(errMsg, conn, null, null, ref errorMsg);
                return string.IsNullOrEmpty(errorMsg);
            }
            catch
            {
                return false;
            }

        }
        /// <summary>
        /// Reads the CREATE TABLE statement of the download table from sqlite_master and returns ""
        /// when no row comes back. The term becomes the column alias, but the row is read by the
        /// name strValue, so only that alias yields a value; every caller passes it.
        /// </summary>
        private string GetDBInfoValue(string term)
        {
            string _result = string.Empty;
            DataTable dtResult = SQLiteClass.ExecuteSQL(string.Format("SELECT sql AS {0} FROM sqlite_master WHERE type='table' AND name='download'", term), m_myconnection);
            if (dtResult != null && dtResult.Rows.Count > 0)
            {
                _result = Common.GetValue<string>(dtResult.Rows[0]["strValue"], string.Empty);
            }
            return _result;
        }
        /// <summary>
        /// True when a DBInfo row with nKey -1 exists; used only to decide whether to run the
        /// DBInfo CREATE.
        /// </summary>
        private bool IsDbVersionExist()
        {
            string message = string.Empty;
            return SQLiteClass.CheckExistData("SELECT * FROM DBINFO WHERE nKey=-1", m_myconnection, ref message);
        }
        /// <summary>
        /// An empty stored value means no version row; a non-empty one is parsed by the Version
        /// constructor, which throws on malformed text and leaves the exception to the caller.
        /// </summary>
        private Version Get_LocalDBVersion()
        {
            Version current = new Version("1.0.0.0");
            string tmp = Get_DBInfo(DBInfoKey.key_Version);
            if (tmp.Length > 0)
            {
                current = new Version(tmp);
            }
            return current;
        }
        /// <summary>
        /// 取出DBInfo值
        /// </summary>
        public string Get_DBInfo(DBInfoKey key)
        {
            var result = "";
            try
            {
                // ToString("d") gives the enum member's underlying number as text, which
                // Convert.ToInt32 turns back into the nKey integer. The first column of the first
                // row is returned; no row or any exception gives "".
                DataTable dt = SQLiteClass.ExecuteSQL(string.Format("SELECT strValue FROM DBInfo where nKey={0}", Convert.ToInt32(key.ToString("d"))), m_myconnection);
                if (dt != null && dt.Rows.Count > 0)
                {
                    result = dt.Rows[0][0].ToString();
                }
            }
            catch
            {

            }
            return result;
        }
        /// <summary>
        /// Updates the existing version row on the shared connection; returns false when
        /// ExecuteNoneQuery reports an error or throws.
        /// </summary>
        private bool SetLocalDBVersion(Version version)
        {
            return UpdateDBInfo(DBInfoKey.key_Version, version.ToString());
        }
        /// <summary>
        /// 插入DBInfo值
        /// </summary>
        public bool Insert_DBInfo(DBInfoKey key, string value)
        {
            // Public entry that writes on the shared connection by passing null as the connection.
            return InsertDBInfo(key, value, null);
        }
        /// <summary>
        /// Writes a key-value pair with INSERT OR REPLACE, creating the row or overwriting it. A
        /// null conn means the shared connection; CreateCurrentDb passes its own because the shared
        /// one does not exist yet. Returns true only when errMsg stays empty; exceptions return
        /// false.
        /// </summary>
        private bool InsertDBInfo(DBInfoKey key, string value, SqliteConnection conn)
        {
            var ret = false;

            if (conn == null)
            {
                conn = m_myconnection;
            }
            try
            {
                string copyErrMsg = string.Empty;
                SQLiteClass.ExecuteNoneQuery(
                string.Format(
                    "INSERT OR REPLACE INTO DBInfo (nKey,strValue)VALUES ({0},'{1}');",
                    Convert.ToInt32(key.ToString("d")), SQLiteClass.ReplaceSqlStr(value)), conn, null, null, ref copyErrMsg);
                ret = copyErrMsg.Length == 0 ? true : false;
            }
            catch
            {

            }
            return ret;
        }
        /// <summary>
        /// Changes only an existing row for the key on the shared connection; an UPDATE that
        /// matches zero rows is not reported as an error.
        /// </summary>
        private bool UpdateDBInfo(DBInfoKey key, string value)
        {
            bool ret = false;
            try
            {
                string copyErrMsg = string.Empty;
                SQLiteClass.ExecuteNoneQuery(
                string.Format(
                    "UPDATE DBInfo SET strValue = '{0}' WHERE nKey = {1}",
                    SQLiteClass.ReplaceSqlStr(value), Convert.ToInt32(key.ToString("d"))), m_myconnection, null, null, ref copyErrMsg);
                ret = copyErrMsg.Length == 0 ? true : false;
            }
            catch
            {

            }
            return ret;
        }
        /// <summary>
        /// Used for new files, where the version row does not exist yet, so it needs INSERT OR
        /// REPLACE rather than the UPDATE of the other overload.
        /// </summary>
        private bool SetLocalDBVersion(Version version, SqliteConnection conn)
        {
            return InsertDBInfo(DBInfoKey.key_Version, version.ToString(), conn);
        }

        /// <summary>
        /// 下载资源的总资源大小
        /// </summary>
        public long GetTotalResourceSize()
        {
            // Sums resourceSize over rows whose status is not 5 and whose isDeleted text is '0'.
            // SQL SUM over no rows gives NULL, which is passed to GetValue with 0 as its fallback;
            // a query exception is logged and 0 returned.
            long TotalResSize = 0;
            try
            {
                DataTable dt = SQLiteClass.ExecuteSQL("Select Sum(resourceSize) as totalSize From download Where status <> 5 and isDeleted='0'", m_myconnection);
                if (dt.Rows.Count > 0)
                {
                    TotalResSize = Common.GetValue<long>(dt.Rows[0][0], 0);
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "GetTotalResourceSize");
            }
            return TotalResSize;
        }
        /// <summary>
        /// Reads a row with all columns, including the Apple-specific ones and Cookies.
        /// </summary>
        private MultiThreadDownloadItemInfo GetTaskFromDataRow(DataRow dr)
        {
            return GetTaskFromDataRow(dr, false);
        }

        /// <summary>
        /// Copies one download row into a new MultiThreadDownloadItemInfo, turning stored seconds
        /// back into DateTime, numeric codes into enums and '0'/'1' text into bool. With isOld true
        /// the AppleMetadata, AppleId, ItemId, Company, Price and Cookies columns are not read, so
        /// rows from a table lacking them can still be loaded. Any exception, such as a missing
        /// column, is swallowed and the task is returned with only the fields set before the
        /// failure.
        /// </summary>
        private MultiThreadDownloadItemInfo GetTaskFromDataRow(DataRow dr, bool isOld)
        {
            MultiThreadDownloadItemInfo task = new MultiThreadDownloadItemInfo();
            try
            {
                task.TaskID = Common.GetValue<long>(dr["taskID"], 0);
                task.ResourceSize = Common.GetValue<long>(dr["resourceSize"], 0);
                task.ReceiveSize = Common.GetValue<long>(dr["receiveSize"], 0);
                task.Class = ((ResourceClass)Common.GetValue<long>(dr["class"], 0));
                task.Type = ((ResourceType)Common.GetValue<long>(dr["type"], 0));
                task.Status = ((TaskState)Common.GetValue<long>(dr["status"], 0));
                task.FileCreate = Common.GetValue<long>(dr["fileCreate"], 0) != 0;
                task.IsDeleted = Common.GetValue<long>(dr["isDeleted"], 0) != 0;
                task.CreateTime = ConvertIntDateTime(Common.GetValue<long>(dr["createTime"], 0));
                task.ModifyTime = ConvertIntDateTime(Common.GetValue<long>(dr["modifyTime"], 0));
                task.DeleteTime = ConvertIntDateTime(Common.GetValue<long>(dr["deleteTime"], 0));
                task.CompletedTime = ConvertIntDateTime(Common.GetValue<long>(dr["completedTime"], 0));
                task.UpdateTime = ConvertIntDateTime(Common.GetValue<long>(dr["updateTime"], 0));
                task.Sort = Common.GetValue<long>(dr["sort"], 0);
                string name = Common.GetValue<string>(dr["name"], string.Empty);
                string folder = Common.GetValue<string>(dr["folder"], string.Empty);
                string url = Common.GetValue<string>(dr["url"], string.Empty);
                task.Category = Common.GetValue<string>(dr["category"], string.Empty);
                task.Name = name;
                task.SaveFolder = folder;
                task.Url = url;
                task.ReferenceUrl = Common.GetValue<string>(dr["referenceUrl"], string.Empty);
                task.SourceUrl = Common.GetValue<string>(dr["sourceUrl"], string.Empty);
                task.AppleUrl = Common.GetValue<string>(dr["appleUrl"], string.Empty);
                task.Version = Common.GetValue<string>(dr["version"], string.Empty);
                task.Identifier = Common.GetValue<string>(dr["identifier"], string.Empty);
                task.Requirements = Common.GetValue<string>(dr["requirements"], string.Empty);
                task.Developer = Common.GetValue<string>(dr["developer"], string.Empty);
                task.Description = Common.GetValue<string>(dr["description"], string.Empty);
                task.UrlId = Common.GetValue<string>(dr["urlId"], string.Empty);
                task.LoadId = Common.GetValue<string>(dr["loadId"], string.Empty);
                // Source falls back to 1 rather than 0 when the value cannot be read.
                task.Source = ((TaskSource)Common.GetValue<int>(dr["source"], 1));
                task.NeedCookie = Common.GetValue<long>(dr["needCookie"], 0) != 0;
                task.UploadUrl = Common.GetValue<string>(dr["uploadUrl"], string.Empty);
                task.AverageSpeed = Common.GetValue<long>(dr["averageSpeed"], 0);
                task.IsRepair = Common.GetValue<long>(dr["IsRepair"], 0) != 0;
                if (!isOld)
                {
                    // Insert_Task and Update_Task store this URL-encoded, so it is decoded here to
                    // get back the original text.
                    task.AppleMetadata = HttpUtility.UrlDecode(Common.GetValue<string>(dr["AppleMetadata"], string.Empty));
                    task.AppleId = Common.GetValue<string>(dr["AppleId"], string.Empty);
                    task.ItemId = Common.GetValue<string>(dr["ItemId"], string.Empty);
                    task.Company = Common.GetValue<string>(dr["Company"], string.Empty);
                    task.Price = Common.GetValue<string>(dr["Price"], string.Empty);
                    // Cookies are stored as the task's CookiesString and rebuilt into a dictionary
                    // by charToDictionary.
                    task.Cookies = this.charToDictionary(Common.GetValue<string>(dr["Cookies"], string.Empty));
                }
                task.VersionId = Common.GetValue<long>(dr["VersionId"], 0);
            }
            catch
            { }
            return task;
        }
        private Dictionary<string, string> charToDictionary(string str)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (string.IsNullOrEmpty(str))
            {
                return result;
            }
            string[] item = str.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            if (item == null)
            {
                return result;
            }
            string[] cookieItem = null;
            char splitChar = '\x00a0';
            for (int i = 0; i <= (item.Length - 1); i++)
            {
                cookieItem = item[i].Split(new char[] { splitChar }, StringSplitOptions.RemoveEmptyEntries);
                // The trimmed name is the key checked, so names differing only by surrounding
                // spaces count as duplicates and keep the first value.
                if (((cookieItem != null) && (cookieItem.Length == 2)) && !result.ContainsKey(cookieItem[0].Trim()))
                {
                    result.Add(cookieItem[0].Trim(), cookieItem[1].Trim());
                }
            }
            return result;
        }

        /// <summary>
        /// Reports whether any row has this file name and a folder equal to the file's directory,
        /// either as returned by Path.GetDirectoryName or after Folder.PathFormat. Each CASE
        /// expression yields the stored value with backslashes turned into '/', because a value
        /// with neither separator is unchanged by the replace; e.g. a stored folder C:\a\b compares
        /// as C:/a/b. Exceptions are logged together with the path and give false.
        /// </summary>
        public bool CheckFileExist(string filepath)
        {
            bool IsExist = false;
            try
            {
                string _sqlCheck = "select folder from download where (case when instr(replace(name,'\\','/'),'/')>0 then replace(name,'\\','/') else name end)='{0}' AND ((case when instr(replace(folder,'\\','/'),'/')>0 then replace(folder,'\\','/') else folder end) = '{1}' or (case when instr(replace(folder,'\\','/'),'/')>0 then replace(folder,'\\','/') else folder end) = '{2}')";
                string Name = Path.GetFileName(filepath);
                string folderPath = Path.GetDirectoryName(filepath);
                DataTable dtCheck = SQLiteClass.ExecuteSQL(string.Format(_sqlCheck, SQLiteClass.ReplaceSqlStr(Name), SQLiteClass.ReplaceSqlStr(folderPath), Folder.PathFormat(SQLiteClass.ReplaceSqlStr(folderPath))), m_myconnection);
                if (dtCheck != null && dtCheck.Rows.Count > 0)
                {
                    IsExist = true;
                }
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString() + filepath, "CheckFileExist");
            }
            return IsExist;
        }

        /// <summary>
        /// Returns every row created at or before the moment ExpireDays before now, measured as
        /// seconds since DateTime.MinValue. The cutoff is quoted in the SQL, but createTime has
        /// INTEGER affinity, so SQLite compares it numerically. A null or empty result gives an
        /// empty list.
        /// </summary>
        public List<MultiThreadDownloadItemInfo> GetAll_Task_Overdue()
        {
            List<MultiThreadDownloadItemInfo> list = new List<MultiThreadDownloadItemInfo>();
            string sql;
            DataTable dt;

            DateTime time = DateTime.Now;
            // With ExpireDays 30, a task created 31 days ago has a createTime below the cutoff and
            // is returned, while one created 29 days ago is not.
            time = time.AddDays(-this.ExpireDays);
            sql = this.ConvertDateTimeInt(time).ToString();

            dt = SQLiteClass.ExecuteSQL("select * from download where createTime<='" + sql + "'", m_myconnection);
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                foreach (DataRow dr in dt.Rows)
                {
                    list.Add(this.GetTaskFromDataRow(dr));
                }
            }
            return list;
        }
        /// <summary>
        /// Returns the loadID of a row whose name is saveFile's file name and whose
        /// slash-normalized folder equals its directory, raw or after Folder.PathFormat. An empty
        /// saveFile returns "" without a query, and a null one throws on Length. The query has no
        /// ORDER BY, so with several matches the row whose loadID is returned is not fixed.
        /// </summary>
        public string Get_Task_LoadID(string saveFile)
        {
            if (saveFile.Length == 0)
            {
                return "";
            }
            var LoadID = "";
            var sql = string.Format(@"
select loadID from download where name='{2}'
and ((case when instr(replace(folder,'\','/'),'/')>0 then replace(folder,'\','/') else folder end) = '{0}' or
(case when instr(replace(folder,'\','/'),'/')>0 then replace(folder,'\','/') else folder end) = '{1}')
", SQLiteClass.ReplaceSqlStr(Path.GetDirectoryName(saveFile)), SQLiteClass.ReplaceSqlStr(Folder.PathFormat(Path.GetDirectoryName(saveFile))), SQLiteClass.ReplaceSqlStr(Path.GetFileName(saveFile))
                );
            DataTable dt = SQLiteClass.ExecuteSQL(sql, m_myconnection);
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                LoadID = Common.GetValue(dt.Rows[0][0], "");
            }
            return LoadID;
        }
        /// <summary>
        /// The shorter overloads default source to TaskSource.All and isCheckAccount to false
        /// before reaching the four-argument form.
        /// </summary>
        public MultiThreadDownloadItemInfo Get_Task(MultiThreadDownloadItemInfo newInfo, string saveFile)
        {
            return Get_Task(newInfo, saveFile, TaskSource.All);
        }
        public MultiThreadDownloadItemInfo Get_Task(MultiThreadDownloadItemInfo newInfo, string saveFile, bool isCheckAccount)
        {
            return Get_Task(newInfo, saveFile, TaskSource.All, isCheckAccount);
        }
        public MultiThreadDownloadItemInfo Get_Task(MultiThreadDownloadItemInfo newInfo, string saveFile, TaskSource source)
        {
            return Get_Task(newInfo, saveFile, source, false);
        }
        /// <summary>
        /// Finds an existing row for a task and returns the first match, or null. For Apple
        /// downloads it matches ItemId and Version, plus AppleId when isCheckAccount is set.
        /// Otherwise it matches url, or sourceUrl when one is given, or the ItemId, Version and
        /// Identifier triple when the url is empty, then narrows by source, by category, and by
        /// saveFile's folder and name.
        /// </summary>
        public MultiThreadDownloadItemInfo Get_Task(MultiThreadDownloadItemInfo newInfo, string saveFile, TaskSource source, bool isCheckAccount)
        {
            MultiThreadDownloadItemInfo task = null;
            string url = newInfo.Url;
            // The opening parenthesis groups the OR alternatives and is closed below before any
            // AND condition is appended, so those conditions apply to the whole group. With url u,
            // no SourceUrl, source All, a category without the GarroVik category string and no
            // saveFile, the query is select * from download where (url = 'u').
            var sql = string.Format(@"select * from download where (url = '{0}'", SQLiteClass.ReplaceSqlStr(url));
            if (newInfo.Source != TaskSource.AppleDownload)
            {
                if (newInfo.SourceUrl.Length > 0)
                {
                    sql += string.Format(@" or sourceUrl = '{0}'", SQLiteClass.ReplaceSqlStr(newInfo.SourceUrl));
                }
                if (string.IsNullOrEmpty(url) && newInfo.Identifier.Length > 0 && newInfo.ItemId.Length > 0)
                {
                    sql += string.Format(@" or (itemid='{0}' and version='{1}' and identifier='{2}')", SqlClass.ReplaceSqlStr(newInfo.ItemId), SqlClass.ReplaceSqlStr(newInfo.Version), SqlClass.ReplaceSqlStr(newInfo.Identifier));
                }
                sql += ")";
                if (source != TaskSource.All)
                {
                    sql += string.Format(" and source={0}", Convert.ToInt32(source));
                }

                // Category narrows the match only when it contains
                // GarroVikDownloadClass.GarroVikDownloadCategroryStr; any other category adds no
                // condition.
                if (newInfo.Category.Contains(GarroVikDownloadClass.GarroVikDownloadCategroryStr))
                {
                    sql += string.Format(@" and category = '{0}'", SqlClass.ReplaceSqlStr(newInfo.Category));
                }


                if (!string.IsNullOrEmpty(saveFile))
                {
                    // Rows whose status is not 5 sort first, so such a row for the same file is
                    // preferred over one with status 5; the folder may equal the directory or its
                    // PathFormat form, either as stored or slash-normalized.
                    sql += string.Format(@"
 and (folder='{0}' or folder='{1}' or
(case when instr(replace(folder,'\','/'),'/')>0 then replace(folder,'\','/') else folder end) = '{0}' or
(case when instr(replace(folder,'\','/'),'/')>0 then replace(folder,'\','/') else folder end) = '{1}') and name = '{2}'
order by case when status<>5 then -1 else 1 end 
",
 SQLiteClass.ReplaceSqlStr(Path.GetDirectoryName(saveFile)), SQLiteClass.ReplaceSqlStr(Folder.PathFormat(Path.GetDirectoryName(saveFile))), SQLiteClass.ReplaceSqlStr(Path.GetFileName(saveFile)));
                }
            }
            else
            {
                // This branch replaces the query built so far, so url, sourceUrl, source, category
                // and saveFile play no part for Apple downloads.
                sql = string.Format(@"select * from download where itemid='{0}' and version='{1}'", SqlClass.ReplaceSqlStr(newInfo.ItemId), SqlClass.ReplaceSqlStr(newInfo.Version));
                if (isCheckAccount)
                {
                    sql += string.Format(" and AppleId='{0}'", SqlClass.ReplaceSqlStr(newInfo.AppleId));
                }
            }


            DataTable dt = SQLiteClass.ExecuteSQL(sql, m_myconnection);
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                task = this.GetTaskFromDataRow(dt.Rows[0]);
            }
            return task;
        }

        /// <summary>
        /// The overloads fill missing filters with All values and empty strings and end in the
        /// six-argument form.
        /// </summary>
        public List<MultiThreadDownloadItemInfo> GetAll_Task()
        {
            return this.GetAll_Task(ResourceClass.All, ResourceType.All, TaskState.All, string.Empty);
        }

        public List<MultiThreadDownloadItemInfo> GetAll_Task(TaskSource source)
        {
            // A one-item list holding TaskState.All adds no status condition in the full overload.
            List<TaskState> res = new List<TaskState>
            {
                TaskState.All
            };
            return this.GetAll_Task(ResourceClass.All, ResourceType.All, res, string.Empty, string.Empty, source);
        }
        public List<MultiThreadDownloadItemInfo> GetAll_Task(ResourceClass resClass, ResourceType resType, TaskState status, string category)
        {
            return this.GetAll_Task(resClass, resType, status, category, string.Empty);
        }

        public List<MultiThreadDownloadItemInfo> GetAll_Task(ResourceClass resClass, ResourceType resType, TaskState status, string category, string description)
        {
            List<TaskState> res = new List<TaskState>();
            res.Add(status);
            return this.GetAll_Task(resClass, resType, res, category, description, TaskSource.All);
        }

        public List<MultiThreadDownloadItemInfo> GetAll_Task(ResourceClass resClass, ResourceType resType, List<TaskState> listStatus, string category, string description)
        {
            return this.GetAll_Task(resClass, resType, listStatus, category, description, TaskSource.All);
        }

        /// <summary>
        /// Lists tasks outside any GarroVikApp/AppCache folder, adding an AND condition for each
        /// filter that is not All or empty. Rows whose status is not 5 come first, then newer
        /// createTime, then larger sort. A null or empty result yields an empty list.
        /// </summary>
        public List<MultiThreadDownloadItemInfo> GetAll_Task(ResourceClass resClass, ResourceType resType, List<TaskState> listStatus, string category, string description, TaskSource source)
        {
            List<MultiThreadDownloadItemInfo> list = new List<MultiThreadDownloadItemInfo>();
            string nSql = @"
select * from download where 1=1 and(case when instr(replace(folder,'\','/'),'/')>0 then replace(folder,'\','/') else folder end) not like  '%GarroVikApp/AppCache%' 
{0}
order by case when status<>5 then -1 else 1 end,createTime desc,sort desc;";
            // Collects the optional AND conditions that replace {0} in the template; an empty
            // builder leaves only the AppCache exclusion.
            var sqlwhere = new StringBuilder(100);
            if (source != TaskSource.All)
            {
                sqlwhere.Append(string.Format(" and source={0}", Convert.ToInt32(source)));
            }
            if (resClass != ResourceClass.All)
            {
                sqlwhere.Append(string.Format(" and class={0}", Convert.ToInt32(resClass).ToString()));
            }
            if (resType != ResourceType.All)
            {
                sqlwhere.Append(string.Format(" and type={0}", Convert.ToInt32(resType).ToString()));
            }

            // Several states become one OR group: for [2, 3] the loop builds " status=2 OR
            // status=3 OR", Substring drops the trailing OR, and the fragment becomes " and (
            // status=2 OR status=3 )". Each listed value is used as a number, All included. An
            // empty list adds no condition.
            if (listStatus.Count > 1)
            {
                string strTmp = "";

                foreach (TaskState tmpStatus in listStatus)
                {
                    strTmp += string.Format(" status={0} OR", Convert.ToInt32(tmpStatus).ToString());
                }
                strTmp = strTmp.Substring(0, strTmp.Length - 2);

                sqlwhere.Append(string.Format(" and ({0})", strTmp));

            }
            else if (listStatus.Count == 1)
            {
                TaskState tmpStatus = listStatus[0];
                if (tmpStatus != TaskState.All)
                {
                    sqlwhere.Append(string.Format(" and status={0}", Convert.ToInt32(tmpStatus).ToString()));
                }
            }
            // A category equal to string.Empty adds no condition; a non-empty one must match
            // exactly.
            if (category != string.Empty)
            {
                sqlwhere.Append(string.Format(" and category = '{0}'", SQLiteClass.ReplaceSqlStr(category)));
            }
            // Excludes rows whose folder ends with description; SQLite's LIKE ignores ASCII case,
            // so Temp also excludes a folder ending in temp.
            if (!string.IsNullOrEmpty(description))
            {
                sqlwhere.Append(string.Format(" and folder not like '%{0}'", SQLiteClass.ReplaceSqlStr(description)));
            }

            DataTable dt = SQLiteClass.ExecuteSQL(string.Format(nSql, sqlwhere.ToString()), m_myconnection);
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                foreach (DataRow dr in dt.Rows)
                {
                    MultiThreadDownloadItemInfo task = this.GetTaskFromDataRow(dr);
                    list.Add(task);
                }
            }
            return list;
        }

        /// <summary>
        /// Same filters and ordering as GetAll_Task, but keeps only rows inside a
        /// GarroVikApp/AppCache folder whose slash-normalized path contains the encrypted form of
        /// strUserID.
        /// </summary>
        public List<MultiThreadDownloadItemInfo> GetAll_Task_GarroVik(ResourceClass resClass, ResourceType resType, List<TaskState> listStatus, string category, string description, string strUserID, TaskSource source)
        {
            List<MultiThreadDownloadItemInfo> list = new List<MultiThreadDownloadItemInfo>();
            string nSql = @"
select * from download where 1=1 and folder like '%GarroVikApp/AppCache%' 
{0}
order by case when status<>5 then -1 else 1 end,createTime desc,sort desc;
";
            var sqlwhere = new StringBuilder(100);
            if (source != TaskSource.All)
            {
                sqlwhere.Append(string.Format(" and source={0}", Convert.ToInt32(source)));
            }
            if (resClass != ResourceClass.All)
            {
                sqlwhere.Append(string.Format(" and class={0}", Convert.ToInt32(resClass).ToString()));
            }
            if (resType != ResourceType.All)
            {
                sqlwhere.Append(string.Format(" and type={0}", Convert.ToInt32(resType).ToString()));
            }

            if (listStatus.Count > 1)
            {
                string strTmp = "";

                foreach (TaskState tmpStatus in listStatus)
                {
                    strTmp += string.Format(" status={0} OR", Convert.ToInt32(tmpStatus).ToString());
                }
                strTmp = strTmp.Substring(0, strTmp.Length - 2);

                sqlwhere.Append(string.Format(" and ({0})", strTmp));

            }
            else if (listStatus.Count == 1)
            {
                TaskState tmpStatus = listStatus[0];
                if (tmpStatus != TaskState.All)
                {
                    sqlwhere.Append(string.Format(" and status={0}", Convert.ToInt32(tmpStatus).ToString()));
                }
            }
            if (category != string.Empty)
            {
                sqlwhere.Append(string.Format(" and category = '{0}'", SQLiteClass.ReplaceSqlStr(category)));
            }
            if (!string.IsNullOrEmpty(description))
            {
                sqlwhere.Append(string.Format(" and folder not like '%{0}'", SQLiteClass.ReplaceSqlStr(description)));
            }


            // EncryptLocalString returns a null or empty ID unchanged, so an empty strUserID gives
            // like '%%' and the user condition matches every row; a failed encryption likewise
            // leaves the plain ID in the pattern.
            sqlwhere.Append(string.Format(" and (case when instr(replace(folder,'\\','/'),'/')>0 then replace(folder,'\\','/') else folder end) like '%{0}%'", SQLiteClass.ReplaceSqlStr(EncryptLocalString(strUserID))));


            DataTable dt = SQLiteClass.ExecuteSQL(string.Format(nSql, sqlwhere.ToString()), m_myconnection);
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                foreach (DataRow dr in dt.Rows)
                {
                    MultiThreadDownloadItemInfo task = this.GetTaskFromDataRow(dr);
                    list.Add(task);
                }
            }
            return list;
        }
        /// <summary>
        /// Counts rows whose status is not 5 and whose name ends in .ipa (in any case, under LIKE),
        /// with the same optional filters and encrypted user-ID folder match as
        /// GetAll_Task_GarroVik but without the AppCache folder condition.
        /// </summary>
        public int GetUnDownloaded_Task_Count_GarroVik(ResourceClass resClass, ResourceType resType, List<TaskState> listStatus, string category, string description, string strUserID, TaskSource source)
        {
            List<MultiThreadDownloadItemInfo> list = new List<MultiThreadDownloadItemInfo>();
            string nSql = @"select * from download where status!=5 {0} and name like '%.ipa'";
            var sqlwhere = new StringBuilder(100);
            if (source != TaskSource.All)
            {
                sqlwhere.Append(string.Format(" and source={0}", Convert.ToInt32(source)));
            }
            if (resClass != ResourceClass.All)
            {
                sqlwhere.Append(string.Format(" and class={0}", Convert.ToInt32(resClass).ToString()));
            }
            if (resType != ResourceType.All)
            {
                sqlwhere.Append(string.Format(" and type={0}", Convert.ToInt32(resType).ToString()));
            }

            if (listStatus.Count > 1)
            {
                string strTmp = "";

                foreach (TaskState tmpStatus in listStatus)
                {
                    strTmp += string.Format(" status={0} OR", Convert.ToInt32(tmpStatus).ToString());
                }
                strTmp = strTmp.Substring(0, strTmp.Length - 2);

                sqlwhere.Append(string.Format(" and ({0})", strTmp));

            }
            else if (listStatus.Count == 1)
            {
                TaskState tmpStatus = listStatus[0];
                if (tmpStatus != TaskState.All)
                {
                    sqlwhere.Append(string.Format(" and status={0}", Convert.ToInt32(tmpStatus).ToString()));
                }
            }
            if (category != string.Empty)
            {
                sqlwhere.Append(string.Format(" and category = '{0}'", SQLiteClass.ReplaceSqlStr(category)));
            }
            if (!string.IsNullOrEmpty(description))
            {
                sqlwhere.Append(string.Format(" and folder not like '%{0}'", SQLiteClass.ReplaceSqlStr(description)));
            }


            sqlwhere.Append(string.Format(" and (case when instr(replace(folder,'\\','/'),'/')>0 then replace(folder,'\\','/') else folder end) like '%{0}%'", SQLiteClass.ReplaceSqlStr(EncryptLocalString(strUserID))));
            sqlwhere.Append(string.Format(""));



            // The count is the number of rows returned rather than a SQL COUNT, so every matching
            // row is loaded into the DataTable.
            return SQLiteClass.ExecuteSQL(string.Format(nSql, sqlwhere.ToString()), m_myconnection).Rows.Count;
        }

        /// <summary>
        /// Loads every row through the given connection, not the shared one, using the isOld
        /// reading that skips the Apple and Cookies columns.
        /// </summary>
        public List<MultiThreadDownloadItemInfo> GetAll_Task_Old(SqliteConnection conn)
        {
            List<MultiThreadDownloadItemInfo> list = new List<MultiThreadDownloadItemInfo>();
            DataTable dt = SQLiteClass.ExecuteSQL("select * from download", conn);
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                foreach (DataRow dr in dt.Rows)
                {
                    list.Add(this.GetTaskFromDataRow(dr, true));
                }
            }
            return list;
        }

        /// <summary>
        /// The next id is one more than the largest taskID, e.g. 41 gives 42. On an empty table max
        /// returns NULL, which is passed to GetValue with fallback 0, giving 1.
        /// </summary>
        public long Get_Task_NewID()
        {
            long newID = 1L;
            DataTable dt = SQLiteClass.ExecuteSQL("select max(taskID) from download;", m_myconnection);
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                newID = Common.GetValue<long>(dt.Rows[0][0], 0L) + 1L;
            }
            return newID;
        }


        /// <summary>
        /// Deletes every row at or before the same 30-day cutoff GetAll_Task_Overdue uses; each
        /// method reads DateTime.Now itself, so the two cutoffs differ by the time between the
        /// calls. Returns true when no error is reported.
        /// </summary>
        public bool DeleteAll_Task_Overdue()
        {
            string strDt;
            string errMsg;

            DateTime time = DateTime.Now;
            time = time.AddDays(-this.ExpireDays);
            strDt = this.ConvertDateTimeInt(time).ToString();

            string sql = "Delete from download where createTime<='" + strDt + "'";
            errMsg = "";
            SQLiteClass.ExecuteNoneQuery(sql, m_myconnection, null, null, ref errMsg);
            return (errMsg.Length == 0);
        }

        /// <summary>
        /// Wraps the task in a list for the batched overload.
        /// </summary>
        public bool Delete_Task(MultiThreadDownloadItemInfo task)
        {
            List<MultiThreadDownloadItemInfo> list = new List<MultiThreadDownloadItemInfo>();
            list.Add(task);
            return this.Delete_Task(list);
        }
        /// <summary>
        /// Deletes AppCache rows whose slash-normalized folder contains strDeviceID as given,
        /// without EncryptLocalString, and whose createTime is at or before now. An empty ID gives
        /// like '%%' and removes every AppCache row created up to now.
        /// </summary>
        public bool DeleteAll_GarroVikTask_ByDeviceID(string strDeviceID)
        {

            string sql = @"delete from download where 1=1 and (case when instr(replace(folder,'\','/'),'/')>0 then replace(folder,'\','/') else folder end) like '%GarroVikApp/AppCache%'
{0}
;";
            string errMsg = string.Empty;
            long lTimeStamp = this.ConvertDateTimeInt(DateTime.Now);

            var sqlwhere = new StringBuilder(100);
            sqlwhere.Append(string.Format(" and (case when instr(replace(folder,'\\','/'),'/')>0 then replace(folder,'\\','/') else folder end) like '%{0}%'", SQLiteClass.ReplaceSqlStr(strDeviceID)));
            sqlwhere.Append(string.Format(" and createTime <='{0}'", lTimeStamp));
            sqlwhere.Append(string.Format(""));

            SQLiteClass.ExecuteNoneQuery(string.Format(sql, sqlwhere.ToString()), m_myconnection, null, null, ref errMsg);

            return (errMsg.Length == 0);
        }
        /// <summary>
        /// Removes all AppCache rows whose status is not 5; an error reported through errMsg is not
        /// acted on, and only thrown exceptions are logged.
        /// </summary>
        public void ClearAll_GarroVikWaitingTask()
        {
            try
            {
                string sql = @"delete from download where 1=1 and (case when instr(replace(folder,'\','/'),'/')>0 then replace(folder,'\','/') else folder end) like '%GarroVikApp/AppCache%'
and status!=5
;";
                string errMsg = string.Empty;
                SQLiteClass.ExecuteNoneQuery(sql, m_myconnection, null, null, ref errMsg);

            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "ClearAll_GarroVikWaitingTask");
            }
        }
        /// <summary>
        /// Deletes by taskID, sending statements in groups of 30 per ExecuteNoneQuery call; e.g. 65
        /// tasks go out as 30, 30 and 5. Success is an empty errMsg after the last call, and an
        /// empty list makes no call and returns true. A thrown exception is logged and returns
        /// false, and groups already sent stay deleted because no transaction is used.
        /// </summary>
        public bool Delete_Task(List<MultiThreadDownloadItemInfo> listTask)
        {
            bool result = false;
            try
            {
                string errMsg = string.Empty;
                string sb = "Delete FROM download Where taskid={0};";
                StringBuilder strTaskids = new StringBuilder();
                int temp = 0;
                foreach (MultiThreadDownloadItemInfo tmpTask in listTask)
                {
                    // Statements are concatenated, each with its own semicolon, so one group goes
                    // out as a single multi-statement string.
                    strTaskids.Append(string.Format(sb, tmpTask.TaskID));
                    temp ++;
                    if (temp == 30)
                    {
                        SQLiteClass.ExecuteNoneQuery(strTaskids.ToString(), m_myconnection , null, null, ref errMsg);
                        temp = 0;
                        // Setting Length to 0 empties the builder for the next group.
                        strTaskids.Length = 0;
                    }
                }
                if (temp >0)
                {
                    SQLiteClass.ExecuteNoneQuery(strTaskids.ToString(), m_myconnection, null, null, ref errMsg);
                }
                return string.IsNullOrEmpty(errMsg);
            }
            catch (Exception ex)
            {
                Common.LogException(ex.ToString(), "Delete_Task");
            }
            return result;
        }

        /// <summary>
        /// Wraps the task in a list for the batched overload.
        /// </summary>
        public bool Update_Task(MultiThreadDownloadItemInfo task)
        {
            List<MultiThreadDownloadItemInfo> list = new List<MultiThreadDownloadItemInfo>();
            list.Add(task);
            return this.Update_Task(list);
        }
        /// <summary>
        /// Writes each task back by taskID, grouping 30 UPDATE statements per call without a
        /// transaction, so groups already sent stay applied if a later one fails. Times are written
        /// as seconds since DateTime.MinValue, booleans as 1 or 0 and enums as their numbers.
        /// source, needCookie, Jailbreak and IsRepair are not in the SET list and keep their stored
        /// values.
        /// </summary>
        public bool Update_Task(List<MultiThreadDownloadItemInfo> listTask)
        {
            string strsqlPrefix = @"update download set {0} where {1};";
            StringBuilder sbSql = new StringBuilder();
            StringBuilder sbSets = new StringBuilder();
            StringBuilder sbWheres = new StringBuilder();
            string errMsg = string.Empty;
            int temp = 0;
            foreach (MultiThreadDownloadItemInfo tmpTask in listTask)
            {
                temp++;
                sbSets.Length = 0;
                sbWheres.Length = 0;
                sbWheres.Append(string.Format("taskid={0}", tmpTask.TaskID));
                sbSets.Append("resourceSize = " + tmpTask.ResourceSize);
                sbSets.Append(",receiveSize = " + tmpTask.ReceiveSize);
                sbSets.Append(",class = " + Convert.ToInt32(tmpTask.Class));
                sbSets.Append(",type = " + Convert.ToInt32(tmpTask.Type));
                sbSets.Append(",status = " + Convert.ToInt32(tmpTask.Status));
                sbSets.Append(",fileCreate = " + (tmpTask.FileCreate ? "1" : "0"));
                sbSets.Append(",isDeleted = " + (tmpTask.IsDeleted ? "1" : "0"));
                // The quoted seconds are stored as integers through the column's INTEGER affinity,
                // so they compare numerically in the overdue queries.
                sbSets.Append(",createTime = '" + ConvertDateTimeInt(tmpTask.CreateTime) + "'");
                sbSets.Append(",modifyTime = '" + ConvertDateTimeInt(tmpTask.ModifyTime) + "'");
                sbSets.Append(",deleteTime = '" + ConvertDateTimeInt(tmpTask.DeleteTime) + "'");
                sbSets.Append(",completedTime ='" + this.ConvertDateTimeInt(tmpTask.CompletedTime) + "'");
                sbSets.Append(",updateTime ='" + this.ConvertDateTimeInt(tmpTask.UpdateTime) + "'");
                sbSets.Append(",Sort = " + tmpTask.Sort.ToString());
                string Name = tmpTask.Name;
                string Folder = tmpTask.SaveFolder;
                string Url = tmpTask.Url;
                sbSets.Append(",category = '" + SQLiteClass.ReplaceSqlStr(tmpTask.Category) + "'");
                sbSets.Append(",name = '" + SQLiteClass.ReplaceSqlStr(Name) + "'");
                sbSets.Append(",folder = '" + SQLiteClass.ReplaceSqlStr(Folder) + "'");
                sbSets.Append(",url = '" + SQLiteClass.ReplaceSqlStr(Url) + "'");
                sbSets.Append(",referenceUrl = '" + SQLiteClass.ReplaceSqlStr(tmpTask.ReferenceUrl) + "'");
                sbSets.Append(",sourceUrl = '" + SQLiteClass.ReplaceSqlStr(tmpTask.SourceUrl) + "'");
                sbSets.Append(",appleUrl = '" + SQLiteClass.ReplaceSqlStr(tmpTask.AppleUrl) + "'");
                sbSets.Append(",version = '" + SQLiteClass.ReplaceSqlStr(tmpTask.Version) + "'");
                sbSets.Append(",identifier = '" + SQLiteClass.ReplaceSqlStr(tmpTask.Identifier) + "'");
                sbSets.Append(",requirements = '" + SQLiteClass.ReplaceSqlStr(tmpTask.Requirements) + "'");
                sbSets.Append(",developer = '" + SQLiteClass.ReplaceSqlStr(tmpTask.Developer) + "'");
                sbSets.Append(",description = '" + SQLiteClass.ReplaceSqlStr(tmpTask.Description) + "'");
                // An empty UrlId or LoadId leaves the stored value in place rather than clearing
                // it.
                if (tmpTask.UrlId.Length > 0)
                {
                    sbSets.Append(",urlId = '" + SQLiteClass.ReplaceSqlStr(tmpTask.UrlId) + "'");
                }
                if (tmpTask.LoadId.Length > 0)
                {
                    sbSets.Append(",loadId = '" + SQLiteClass.ReplaceSqlStr(tmpTask.LoadId) + "'");
                }
                sbSets.Append(",uploadUrl = '" + SQLiteClass.ReplaceSqlStr(tmpTask.UploadUrl) + "'");
                sbSets.Append(",serverIP = '" + SQLiteClass.ReplaceSqlStr(tmpTask.ServerIP) + "'");

                sbSets.Append(",averageSpeed = " + tmpTask.AverageSpeed.ToString());

                // URL-encoded on write to match the UrlDecode in GetTaskFromDataRow.
                sbSets.Append(",AppleMetadata = '" + SQLiteClass.ReplaceSqlStr(HttpUtility.UrlEncode(tmpTask.AppleMetadata)) + "'");
                sbSets.Append(",AppleId = '" + SQLiteClass.ReplaceSqlStr(tmpTask.AppleId) + "'");
                sbSets.Append(",ItemId = '" + SQLiteClass.ReplaceSqlStr(tmpTask.ItemId) + "'");
                sbSets.Append(",Company = '" + SQLiteClass.ReplaceSqlStr(tmpTask.Company) + "'");
                sbSets.Append(",Price = '" + SQLiteClass.ReplaceSqlStr(tmpTask.Price) + "'");
                sbSets.Append(",Cookies = '" + SQLiteClass.ReplaceSqlStr(tmpTask.CookiesString) + "'");
                sbSets.Append(",VersionId = " + tmpTask.VersionId);
                sbSql.Append(string.Format(strsqlPrefix, sbSets.ToString(), sbWheres.ToString()));
                if (temp == 30)
                {
                    SQLiteClass.ExecuteNoneQuery(sbSql.ToString(), m_myconnection, null, null, ref errMsg);
                    temp = 0;
                    sbSql.Length = 0;
                }

            }
            if (temp > 0)
            {
                SQLiteClass.ExecuteNoneQuery(sbSql.ToString(), m_myconnection, null, null, ref errMsg);
            }
            return string.IsNullOrEmpty(errMsg);
        }

        /// <summary>
        /// Updates resourceSize and modifyTime on every row with this url, since the match is on
        /// url rather than taskID.
        /// </summary>
        public bool Update_Task_ResourceSize(MultiThreadDownloadItemInfo task)
        {
            string strSql = string.Format(@"update download set resourceSize = {0},modifyTime={1} where url='{2}'", task.ResourceSize, ConvertDateTimeInt(task.ModifyTime), SQLiteClass.ReplaceSqlStr(task.Url));
            string errMsg = string.Empty;
            SQLiteClass.ExecuteNoneQuery(strSql, m_myconnection, null, null, ref errMsg);
            return string.IsNullOrEmpty(errMsg);
        }

        public bool Insert_Task(MultiThreadDownloadItemInfo task)
        {
            List<MultiThreadDownloadItemInfo> list = new List<MultiThreadDownloadItemInfo>();
            list.Add(task);
            return this.Insert_Task(list);
        }

        /// <summary>
        /// Inserts tasks in one transaction on a connection opened just for this call, ten
        /// statements per ExecuteNoneQuery call, and commits only when errMsg is still empty;
        /// otherwise the transaction is disposed without a commit. Each task gets its TaskID and
        /// Sort = TaskID * 1000 written back to the object. Any exception is logged and returns
        /// false, and an open connection is closed at the end.
        /// </summary>
        public bool Insert_Task(List<MultiThreadDownloadItemInfo> list)
        {
            string errMsg = string.Empty;
            string strsqlPrefix = @"insert or replace into download ( {0} ) Values ( {1} );";
            StringBuilder sbCols = new StringBuilder(100);
            StringBuilder sbVals = new StringBuilder(100);
            string strSql = string.Empty;
            SqliteConnection conn = SQLiteClass.CreateConnectionFromFile(m_DBFileName);
            IDbTransaction transaction = null;

            try
            {
                int temp = 0;
                // The transaction belongs to this private connection, so under SQLite's rules the
                // shared connection does not see these rows until Commit.
                transaction = conn.BeginTransaction();
                // The id base comes from the shared connection before any row is inserted and then
                // rises by one per task; a largest taskID of 41 numbers the list 42, 43 and so on.
                long newID = Get_Task_NewID();
                foreach (MultiThreadDownloadItemInfo tmpTask in list)
                {
                    sbCols.Length = 0;
                    sbVals.Length = 0;

                    tmpTask.TaskID = newID++;
                    // Sort is written through Convert.ToInt32, so once TaskID exceeds 2,147,483
                    // the product passes int.MaxValue, the conversion throws OverflowException,
                    // nothing is committed, and the call returns false.
                    tmpTask.Sort = tmpTask.TaskID * 1000;
                    sbCols.Append("resourceSize ,");
                    sbVals.Append(string.Format(@"'{0}',", tmpTask.ResourceSize));
                    sbCols.Append("receiveSize ,");
                    sbVals.Append(string.Format(@"'{0}',", tmpTask.ReceiveSize));
                    sbCols.Append("class ,");
                    sbVals.Append(string.Format(@" '{0}',", Convert.ToInt32(tmpTask.Class)));
                    sbCols.Append("type ,");
                    sbVals.Append(string.Format(@"'{0}',", Convert.ToInt32(tmpTask.Type)));
                    sbCols.Append("status ,");
                    // A task with status None is stored as Download.
                    sbVals.Append(string.Format(@"'{0}',", Convert.ToInt32(tmpTask.Status == TaskState.None ? TaskState.Download : tmpTask.Status)));
                    sbCols.Append("fileCreate ,");
                    sbVals.Append(@" " + (tmpTask.FileCreate ? "'1'" : "'0'") + ",");
                    sbCols.Append("isDeleted ,");
                    sbVals.Append(@" " + (tmpTask.IsDeleted ? "'1'" : "'0'") + ",");
                    sbCols.Append("createTime ,");
                    sbVals.Append(string.Format(@" '{0}',", ConvertDateTimeInt(tmpTask.CreateTime)));
                    sbCols.Append("modifyTime ,");
                    sbVals.Append(string.Format(@" '{0}',", ConvertDateTimeInt(tmpTask.ModifyTime)));
                    sbCols.Append("deleteTime ,");
                    sbVals.Append(string.Format(@" '{0}',", ConvertDateTimeInt(tmpTask.DeleteTime)));
                    sbCols.Append("completedTime ,");
                    sbVals.Append(string.Format(@" '{0}',", ConvertDateTimeInt(tmpTask.CompletedTime)));
                    sbCols.Append("updateTime ,");
                    sbVals.Append(string.Format(@" '{0}',", ConvertDateTimeInt(tmpTask.UpdateTime)));
                    sbCols.Append("Sort ,");
                    sbVals.Append(string.Format(@" '{0}',", Convert.ToInt32(tmpTask.Sort)));
                    sbCols.Append("category ,");
                    sbVals.Append(@" '" + SQLiteClass.ReplaceSqlStr(tmpTask.Category) + "',");

                    string Name = tmpTask.Name;
                    string Folder = tmpTask.SaveFolder;
                    string Url = tmpTask.Url;
                    sbCols.Append("name ,");
                    sbVals.Append(@" '" + SQLiteClass.ReplaceSqlStr(Name) + "',");
                    sbCols.Append("folder ,");
                    sbVals.Append(@" '" + SQLiteClass.ReplaceSqlStr(Folder) + "',");
                    sbCols.Append("url ,");
                    sbVals.Append(@" '" + SQLiteClass.ReplaceSqlStr(Url) + "',");
                    sbCols.Append("referenceUrl ,");
                    sbVals.Append(@" '" + SQLiteClass.ReplaceSqlStr(tmpTask.ReferenceUrl) + "',");
                    sbCols.Append("sourceUrl ,");
                    sbVals.Append(@" '" + SQLiteClass.ReplaceSqlStr(tmpTask.SourceUrl) + "',");
                    sbCols.Append("appleUrl ,");
                    sbVals.Append(@" '" + SQLiteClass.ReplaceSqlStr(tmpTask.AppleUrl) + "',");
                    sbCols.Append("version ,");
                    sbVals.Append(@" '" + SQLiteClass.ReplaceSqlStr(tmpTask.Version) + "',");
                    sbCols.Append("identifier ,");
                    sbVals.Append(@" '" + SQLiteClass.ReplaceSqlStr(tmpTask.Identifier) + "',");
                    sbCols.Append("requirements ,");
                    sbVals.Append(@" '" + SQLiteClass.ReplaceSqlStr(tmpTask.Requirements) + "',");
                    sbCols.Append("developer ,");
                    sbVals.Append(@" '" + SQLiteClass.ReplaceSqlStr(tmpTask.Developer) + "',");
                    sbCols.Append("description ,");
                    sbVals.Append(@" '" + SQLiteClass.ReplaceSqlStr(tmpTask.Description) + "',");
                    sbCols.Append("urlId ,");
                    sbVals.Append(@" '" + SQLiteClass.ReplaceSqlStr(tmpTask.UrlId) + "',");
                    sbCols.Append("loadId ,");
                    sbVals.Append(@" '" + SQLiteClass.ReplaceSqlStr(tmpTask.LoadId) + "',");
                    sbCols.Append("source,");
                    sbVals.Append(@" '" + Convert.ToInt32(tmpTask.Source) + "',");
                    sbCols.Append("needCookie,");
                    sbVals.Append(@" '" + Convert.ToInt32(tmpTask.NeedCookie) + "',");
                    sbCols.Append("uploadUrl , ");
                    sbVals.Append(@" '" + SQLiteClass.ReplaceSqlStr(tmpTask.UploadUrl) + "',");
                    sbCols.Append("averageSpeed , ");
                    sbVals.Append(@" '" + tmpTask.AverageSpeed.ToString() + "',");
                    sbCols.Append("serverIP , ");
                    sbVals.Append(@" '" + SQLiteClass.ReplaceSqlStr(tmpTask.ServerIP) + "',");

                    sbCols.Append("AppleMetadata , ");
                    sbVals.Append(@" '" + SQLiteClass.ReplaceSqlStr(HttpUtility.UrlEncode(tmpTask.AppleMetadata)) + "',");
                    sbCols.Append("AppleId , ");
                    sbVals.Append(@" '" + SQLiteClass.ReplaceSqlStr(tmpTask.AppleId) + "',");
                    sbCols.Append("ItemId , ");
                    sbVals.Append(@" '" + SQLiteClass.ReplaceSqlStr(tmpTask.ItemId) + "',");
                    sbCols.Append("Company , ");
                    sbVals.Append(@" '" + SQLiteClass.ReplaceSqlStr(tmpTask.Company) + "',");
                    sbCols.Append("Price , ");
                    sbVals.Append(@" '" + SQLiteClass.ReplaceSqlStr(tmpTask.Price) + "',");
                    sbCols.Append("Cookies , ");
                    sbVals.Append(@" '" + SQLiteClass.ReplaceSqlStr(tmpTask.CookiesString) + "',");
                    sbCols.Append("Jailbreak ,");
                    sbVals.Append(@" " + (tmpTask.Jailbreak ? "'1'" : "'0'") + ",");
                    sbCols.Append("IsRepair ,");
                    sbVals.Append(@" " + (tmpTask.IsRepair ? "'1'" : "'0'") + ",");
                    // taskID is not among the listed columns, so SQLite assigns the INTEGER
                    // PRIMARY KEY value of each inserted row itself.
                    sbCols.Append("VersionId ");
                    sbVals.Append(@"'" + tmpTask.VersionId + "'");


                    // TrimStart(',') strips only leading commas; each list already begins with a
                    // column name or value, so the text passes through unchanged.
                    strSql += string.Format(
                    strsqlPrefix,
                        sbCols.ToString().TrimStart(','),
                        sbVals.ToString().TrimStart(',')
                        );
                    temp++;
                    // Groups of ten; e.g. 23 tasks are sent as 10, 10 and 3 statements.
                    if (temp == 10)
                    {
                        SQLiteClass.ExecuteNoneQuery(strSql, conn, null, transaction, ref errMsg);
                        strSql = string.Empty;
                        temp = 0;
                    }




                }
                if (temp > 0)
                {
                    SQLiteClass.ExecuteNoneQuery(strSql, conn, null, transaction, ref errMsg);
                }
                // Commit depends only on errMsg, so an error left there by any earlier group keeps
                // all groups from being committed.
                if (errMsg.Length == 0)
                {
                    transaction.Commit();
                }
            }
            catch (Exception ex)
            {
                errMsg = ex.ToString();
                Common.LogException(ex.ToString(), "insert_task");
            }
            finally
            {
                if (transaction != null)
                {
                    transaction.Dispose();
                }

                // Only an open connection is closed and disposed here.
                if ((conn != null) && (conn.State == ConnectionState.Open))
                {
                    conn.Close();
                    conn.Dispose();
                    conn = null;
                }
                sbCols = null;
                sbVals = null;

            }

            if (errMsg.Length == 0)
            {
                return true;
            }
            return false;
        }

        // Seconds elapsed since DateTime.MinValue
        private long ConvertDateTimeInt(DateTime a)
        {
            // One day and 1.9 seconds after DateTime.MinValue gives 86401; the cast truncates the
            // fraction, so a round trip through ConvertIntDateTime drops sub-second parts and any
            // DateTimeKind.
            TimeSpan ts = a - DateTime.MinValue;
            return (long)ts.TotalSeconds;
        }

        // DateTime.MinValue plus the given number of seconds
        private DateTime ConvertIntDateTime(long a)
        {
            DateTime dtDateTime = DateTime.MinValue;

            // A stored 0 gives back DateTime.MinValue, and 86400 gives one day after it.
            return dtDateTime.AddSeconds(a);
        }


        
        /// <summary>
        /// Writes or replaces the installStatus row for apparg.guid, storing appleid and type as
        /// text and the whole object's JSON in Source; returns true when errMsg stays empty.
        /// </summary>
        public bool Insert_InstallStatus(AppInstallStatusArgs apparg)
        {
            string errMsg = string.Empty;
            string strsqlPrefix = "insert or replace into installStatus ( {1} ) Values ( {2} );";
            string strColumns = string.Empty;
            string strVuales = string.Empty;
            string strSql = string.Empty;
            try
            {
                // Serializes with Delete_InstallStatus only; other methods on the shared
                // connection do not wait on this lock.
                lock (m_safeObj)
                {

                    strColumns += "guid ,";
                    strVuales += " '" + SQLiteClass.ReplaceSqlStr(apparg.guid) + "',";
                    strColumns += "appleid ,";
                    strVuales += " '" + SQLiteClass.ReplaceSqlStr(apparg.appleid.ToString()) + "',";
                    strColumns += "AppVer ,";
                    strVuales += " '" + SQLiteClass.ReplaceSqlStr(apparg.AppVer) + "',";
                    strColumns += "type ,";
                    strVuales += " '" + SQLiteClass.ReplaceSqlStr(apparg.type.ToString()) + "',";
                    strColumns += "FilePath ,";
                    strVuales += " '" + SQLiteClass.ReplaceSqlStr(apparg.FilePath) + "',";
                    strColumns += "Source ";
                    strVuales += " '" + SQLiteClass.ReplaceSqlStr(apparg.ToJson()) + "'";


                    // The template uses only {1} and {2}, so the leading guid argument is ignored
                    // and the column and value lists fill those slots.
                    strSql += string.Format(
                        strsqlPrefix,
                            SQLiteClass.ReplaceSqlStr(apparg.guid),
                            strColumns.TrimStart(','),
                            strVuales.TrimStart(',')
                            );
                    SQLiteClass.ExecuteNoneQuery(strSql, m_myconnection, null, null, ref errMsg);
                }
            }
            catch
            {

            }
            return string.IsNullOrEmpty(errMsg);
        }

        /// <summary>
        /// Deletes the row for apparg.guid under m_safeObj; returns true when no error is reported
        /// and false only if an exception is thrown.
        /// </summary>
        public bool Delete_InstallStatus(AppInstallStatusArgs apparg)
        {
            bool result = false;
            try
            {
                lock (m_safeObj)
                {
                    string errMsg = string.Empty;
                    string strSql = "Delete FROM installStatus";
                    strSql += string.Format(" Where guid = '{0}'", SQLiteClass.ReplaceSqlStr(apparg.guid));
                    SQLiteClass.ExecuteNoneQuery(strSql, m_myconnection, null, null, ref errMsg);

                    return string.IsNullOrEmpty(errMsg);
                }

            }
            catch
            {
            }
            return result;
        }

        /// <summary>
        /// Rebuilds every installStatus row from its stored JSON, sets AppVer and FilePath from
        /// their own columns, then reloads the JSON. A row that throws is logged and skipped, so
        /// the remaining rows are still returned.
        /// </summary>
        public List<AppInstallStatusArgs> GetAll_InstallStatus()
        {
            List<AppInstallStatusArgs> list = new List<AppInstallStatusArgs>();
            DataTable dt = SQLiteClass.ExecuteSQL("select * from installStatus", m_myconnection);
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {

                        string guid = Common.GetValue(dr["guid"], "");
                        string appver = Common.GetValue(dr["AppVer"], "");
                        string type = Common.GetValue(dr["type"], "0");
                        string filepath = Common.GetValue(dr["FilePath"], "");
                        string jsondata = Common.GetValue(dr["Source"], "");
                        AppInstallStatusArgs tmp = new AppInstallStatusArgs(jsondata);
                        tmp.AppVer = appver;
                        tmp.FilePath = filepath;
                        tmp.Reload(jsondata);
                        list.Add(tmp);
                    }
                    catch (Exception ex)
                    {
                        Common.LogException(ex.ToString(), "GetAll_InstallStatus");
                    }
                }
            }
            return list;
        }
        /// <summary>
        /// Returns an object prefilled with the requested item id, version and type; a matching row
        /// adds FilePath and the stored JSON. An empty item id or type becomes "0", and a
        /// non-numeric one makes Convert.ToInt32 throw before any query. Rows are ordered by guid
        /// descending, and the loop stops after the first row that loads without an exception.
        /// </summary>
        public AppInstallStatusArgs Get_InstallStatus(string strItemid, string strAppVer, string strType)
        {
            if (string.IsNullOrEmpty(strItemid)) strItemid = "0";
            if (string.IsNullOrEmpty(strType)) strType = "0";
            AppInstallStatusArgs  result =new AppInstallStatusArgs();
            result.type = Convert.ToInt32(strType);
            result.appleid = Convert.ToInt32(strItemid);
            result.AppVer = strAppVer;
            DataTable dt = SQLiteClass.ExecuteSQL(string.Format("select * from installStatus where appleid = '{0}' and AppVer = '{1}' and type='{2}' order by guid desc", strItemid, SQLiteClass.ReplaceSqlStr(strAppVer), strType), m_myconnection);
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                        string filepath = Common.GetValue(dr["FilePath"], "");
                        string jsondata = Common.GetValue(dr["Source"], "");
                        result.FilePath = filepath;
                        result.Reload(jsondata);
                        break;
                    }
                    catch (Exception ex)
                    {
                        Common.LogException(ex.ToString(), "GetAll_InstallStatus");
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Returns null when no row has this FilePath; otherwise the first row that loads without
        /// throwing, with FilePath taken from the argument.
        /// </summary>
        public AppInstallStatusArgs Get_InstallStatus_ByFilePath(string strFilePath)
        {
            AppInstallStatusArgs result = null;
            DataTable dt = SQLiteClass.ExecuteSQL(string.Format("select * from installStatus where FilePath='{0}'", SQLiteClass.ReplaceSqlStr(strFilePath)), m_myconnection);
            if ((dt != null) && (dt.Rows.Count > 0))
            {
                foreach (DataRow dr in dt.Rows)
                {
                    try
                    {
                        result = new AppInstallStatusArgs();
                        string guid = Common.GetValue(dr["guid"], "");
                        string appver = Common.GetValue(dr["AppVer"], "");
                        string type = Common.GetValue(dr["type"], "0");
                        string jsondata = Common.GetValue(dr["Source"], "");
                        result.AppVer = appver;
                        result.FilePath = strFilePath;
                        result.Reload(jsondata);
                        break;
                    }
                    catch (Exception ex)
                    {
                        Common.LogException(ex.ToString(), "GetAll_InstallStatus");
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Inverse of EncryptLocalString: hex text to bytes, DES decryption with Common.RgbKey as
        /// key and IV, then UTF-8. Null, empty or undecryptable input is returned unchanged.
        /// </summary>
        public static string DecryptLocalString(string str)
        {
            string result = str;
            if (!string.IsNullOrEmpty(str))
            {
                try
                {
                    result = Encoding.UTF8.GetString(Common.DecryptDES(Common.FromHexString(str), Common.RgbKey, Common.RgbKey));
                }
                catch (Exception)
                {
                }
            }
            return result;
        }
        /// <summary>
        /// UTF-8 bytes, DES encryption with Common.RgbKey as key and IV, then hex text; the
        /// GarroVik list and count queries search folder paths for this text. Null or empty input,
        /// or a failed encryption, returns the input unchanged.
        /// </summary>
        public static string EncryptLocalString(string str)
        {
            string result = str;
            if (!string.IsNullOrEmpty(str))
            {
                try
                {
                    result = Common.ToHexString(Common.EncryptDES(Encoding.UTF8.GetBytes(str), Common.RgbKey, Common.RgbKey));
                }
                catch (Exception)
                {
                }
            }
            return result;
        }

    }
}
