/*
 * Keeps a local SQLite history of file transfers in two tables: a key/value DBInfo table holding
 * the schema version, and a FileTransfer table of task records. A single lazily built instance
 * opens a shared connection in Reload. Reload creates the file and both tables when they are
 * missing, then checks the stored version and adds the CloudID and TransferFrom columns when they
 * are absent. The other queries go through that connection, except CreateDB and
 * InsertFileTransfer, which each open their own short-lived one. Rows are written from TaskInfo
 * objects and read back into them, with four text fields DES-encrypted on write and decrypted on
 * read.
 */
#region
using System;
using System.IO;
using System.Collections.Generic;
using System.Text;
using System.Xml.Serialization;
using System.Data;
using Mono.Data.Sqlite;
using SqlClass = SeldeVia.SqlClass;
using SQLite3Class = SeldeVia.SQLite3Class;
using quameVik.CoreFoundation;
using GarroVik;
using System.Security.Cryptography;
#endregion

namespace quameVik.Android
{
	public class AirFileTransferDB : IDisposable
    {
		/// <summary>
		/// Database path inside the document folder; Reload creates the file here when it is
		/// missing.
		/// </summary>
		readonly string mAirFileTransferDBFile =Path.Combine (Folder.DocumentFolder , "AirFileTransfer05.db");		
        /// <summary>
        /// Shared connection for the queries; Reload closes any open one and replaces it.
        /// </summary>
        SqliteConnection mConn;
        /// <summary>
        /// Passed as both key arguments to Common.EncryptDES and DecryptDES for Name, Body,
        /// Save_Path and Url; rows written under one value would not decrypt back to their text
        /// under another.
        /// </summary>
        readonly string mDesKey = "CHANGEME";
        /// <summary>
        /// Schema version this code expects; it is stored in DBInfo as two parts, such as 1.0, and
        /// compared with the stored one on each Reload.
        /// </summary>
        Version mDbVersion;

        /// <summary>
        /// Single shared instance, built under locker by GetInstance.
        /// </summary>
        static AirFileTransferDB instance = null;
        static readonly object locker = new object();

        #region 构造函数、单例
        /// <summary>
        /// Private so the instance comes only from GetInstance. mDbVersion is set before Reload
        /// because CreateDB and Check_DBVersion read it.
        /// </summary>
        AirFileTransferDB()
        {
            mDbVersion = new Version("1.0");
            // Runs before Reload, which may create the database file in this folder.
            Folder.CheckFolder(Folder.DocumentFolder);
            Reload();
        }

        /// <summary>
        /// Shares and ShareInstance are two names for the same GetInstance result.
        /// </summary>
        public static AirFileTransferDB Shares { get { return GetInstance(); } }

        public static AirFileTransferDB ShareInstance { get { return GetInstance(); } }

        public static AirFileTransferDB GetInstance()
        {
            // The lock keeps two threads from both building an instance. Reload inside the
            // constructor swallows its own exceptions, so an instance is returned even when the
            // database could not be opened, and Reload can be called on it again later.
            lock (locker)
            {
                if (instance == null)
                {
                    if (instance == null)
                    {
                        instance = new AirFileTransferDB();
                    }
                }
            }
            return instance;
        }
        #endregion

        #region 析构函数
        /// <summary>
        /// Closes the shared connection only when it is open, and ignores errors from the close;
        /// Reload can open a fresh one.
        /// </summary>
        public void Dispose()
        {
            try
            {
                if (mConn != null && mConn.State == ConnectionState.Open)
                {
                    mConn.Close();
                }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region 检查DB版本号
        /// <summary>
        /// Runs right after Reload opens mConn. A missing DBInfo table is created empty, then the
        /// stored version is read and, when it is lower than mDbVersion, the stored row is updated.
        /// Example: stored 0.9 (also the default when no value exists) compares below 1.0, so
        /// Update_DBInfo_Version runs; stored 1.0 compares equal and nothing is written.
        /// </summary>
        void Check_DBVersion()
        {
            if (!Check_DBInfo_Exist())
            {
                CreateTable_DBInfo(mConn);
            }
            Version oldDbVersion = Get_DBInfo_Version();
            if (oldDbVersion.CompareTo(this.mDbVersion) < 0)
            {
                Update_DBInfo_Version(this.mDbVersion);
            }
        }
        #endregion

        #region 重新加载DB
        /// <summary>
        /// Creates the file with its tables when it is missing, closes any open shared connection,
        /// opens a new one, then brings the version row and columns up to date. Returns true only
        /// when every step ran without an exception; any exception is swallowed and leaves false.
        /// </summary>
        public bool Reload()
        {
            bool ret = false;
            try
            {
                // CreateDB uses its own connection and closes it before mConn is opened on the
                // same file.
                if (!File.Exists(mAirFileTransferDBFile))
                {
                    this.CreateDB(mAirFileTransferDBFile);
                }
                if (mConn != null && mConn.State == ConnectionState.Open)
                {
                    mConn.Close();
                }
                mConn = SqlClass.CreateConnectionFromFile(mAirFileTransferDBFile);
                // Must follow opening mConn, as Check_DBVersion and Check_Columns both query
                // through it.
                this.Check_DBVersion();
                this.Check_Columns();
                ret = true;
            }
            catch (Exception)
            {
            }
            return ret;
        }
        #endregion

        #region 创建DB,数据表
        #region 创建DBInfo表格
        /// <summary>
        /// Drops any existing DBInfo table first, so stored keys, the version among them, are lost.
        /// Success means ExecuteNoneQuery left no error text; a thrown exception gives false.
        /// </summary>
        bool CreateTable_DBInfo(SqliteConnection conn)
        {
            string sql = @"
Drop Table IF Exists [DBInfo];
CREATE TABLE [DBInfo] ( 
[keystate] INTEGER,
[value] TEXT
);
";
            try
            {
                string ErrorMessage = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref ErrorMessage);
                return string.IsNullOrEmpty(ErrorMessage) ? true : false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region 创建FileTransfer表
        /// <summary>
        /// Drops and recreates FileTransfer. CloudID and TransferFrom are not in this definition;
        /// Check_Columns adds them on every Reload, so a fresh file gets them too. Commit and From
        /// are bracketed because both are SQL keywords.
        /// </summary>
        bool CreateTable_FileTransfer(SqliteConnection conn)
        {
            string sql = @"
 Drop Table IF Exists [FileTransfer];
 CREATE TABLE FileTransfer(
 [ROWID] INTEGER PRIMARY KEY AUTOINCREMENT
,[Identity] TEXT
,[Type] INTEGER DEFAULT 0
,[Name] TEXT
,[Body] TEXT
,[State] INTEGER DEFAULT 0
,[Create_Time] INTEGER
,[Completed_Time] INTEGER
,[Save_Path] TEXT
,[Url] TEXT
,[Resource_Size] INTEGER DEFAULT 0
,[Receive_Size] INTEGER DEFAULT 0
,[DeviceID] TEXT
,[From] INTEGER DEFAULT 0
,[IsCloud] INTEGER DEFAULT 0
,[CloudType] TEXT
,[CloudKey] TEXT
,[CloudToken] TEXT
,[Commit] INTEGER DEFAULT 0
,[AuthCostTime] INTEGER
,[Expire_Time] INTEGER
)";
            try
            {
                string error = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref error);
                return string.IsNullOrEmpty(error) ? true : false;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region 初始化Db文件
        /// <summary>
        /// Builds a new database file on a separate connection that is always closed in finally.
        /// The &amp;&amp; chain skips the FileTransfer table when DBInfo creation failed. The
        /// version row is inserted either way, and its result is not part of the return value.
        /// </summary>
        bool CreateDB(string path)
        {
            bool ret = true;
            SqliteConnection conn = SqlClass.CreateConnectionFromFile(path);
            try
            {
                ret = ret && CreateTable_DBInfo(conn);
                ret = ret && CreateTable_FileTransfer(conn);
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
        #endregion
        #endregion

        #region Info表操作
        #region 检查DBInfo表是否存在
        /// <summary>
        /// Looks the table up by name in sqlite_master, the SQLite catalog of schema objects,
        /// passing the query to CheckExistData through mConn.
        /// </summary>
        bool Check_DBInfo_Exist()
        {
            string error = string.Empty;
            string sql = @"
SELECT 
  name 
FROM 
  [sqlite_master] 
WHERE 
  type = 'table' AND 
  name = 'DBInfo' ;";
            return SqlClass.CheckExistData(sql, this.mConn, ref error);
        }
        #endregion

        #region 获取DBInfo表中的版本信息
        /// <summary>
        /// Falls back to 0.9 when no version row exists or its value is empty, which counts as
        /// older than mDbVersion 1.0. A stored value that Version cannot parse throws here, and
        /// Reload then returns false.
        /// </summary>
        Version Get_DBInfo_Version()
        {
            Version ver = new Version("0.9");
            string ver1 = Get_DBInfo(DBInfoKey.key_Version);
            if (ver1.Length > 0)
            {
                ver = new Version(ver1);
            }
            return ver;
        }
        #endregion

        #region 通过key获取DBInfo信息
        /// <summary>
        /// key.ToString("d") yields the enum's numeric value as text, which Convert.ToInt32 turns
        /// into the keystate number. Returns the value column of the first matching row, or an
        /// empty string when there is no row or the query throws.
        /// </summary>
        public string Get_DBInfo(DBInfoKey key)
        {
            string ret = string.Empty;
            try
            {
                string sql = string.Format("Select value from [DBInfo] where keystate={0};", Convert.ToInt32(key.ToString("d")));
                DataTable dt = SqlClass.ExecuteSQL(sql, mConn);
                if (dt != null && dt.Rows.Count > 0)
                {
                    ret = dt.Rows[0][0].ToString();
                }
            }
            catch
            { }
            return ret;
        }
        #endregion

        #region 向DBInfo表中插入DBVersion
        /// <summary>
        /// ToString(2) writes only major and minor, so version 1.0 is stored as the text 1.0.
        /// </summary>
        bool Insert_DBInfo_Version(Version ver, SqliteConnection conn)
        {
            return Insert_DBInfo(DBInfoKey.key_Version, ver.ToString(2), conn);
        }
        #endregion

        #region 向DBInfo表插入数据
        /// <summary>
        /// A null conn falls back to mConn; CreateDB passes its own connection because mConn is not
        /// open yet. The value is inlined in a quoted literal after EscapeSqlValue. Returns true
        /// only when no error text came back; an exception leaves false.
        /// </summary>
        bool Insert_DBInfo(DBInfoKey key, string value, SqliteConnection conn)
        {
            bool ret = false;
            if (conn == null)
            {
                conn = mConn;
            }
            try
            {
                string sql = string.Empty;
                const string insertSql = "INSERT INTO [DBInfo](keystate,value) VALUES({0},'{1}')";
                sql = string.Format(insertSql, Convert.ToInt32(key.ToString("d")), EscapeSqlValue(value));
                string ErrorMessage = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref ErrorMessage);
                ret = ErrorMessage.Length == 0 ? true : false;
            }
            catch
            { }
            return ret;
        }
        #endregion

        #region 更新DBInfo表中的DBVersion
        bool Update_DBInfo_Version(Version ver)
        {
            return Update_DBInfo(DBInfoKey.key_Version, ver.ToString(2));
        }
        #endregion

        #region 更新DBInfo表数据
        /// <summary>
        /// Same key encoding and escaping as Insert_DBInfo, but always on mConn, and it changes
        /// only rows whose keystate already exists.
        /// </summary>
        bool Update_DBInfo(DBInfoKey key, string value)
        {
            bool ret = false;
            try
            {
                string sql = string.Empty;
                const string UpdateSql = "UPDATE [DBInfo] SET  value= '{0}' where keystate= {1}";
                sql = string.Format(UpdateSql, EscapeSqlValue(value), Convert.ToInt32(key.ToString("d")));
                string ErrorMessage = string.Empty;
                SqlClass.ExecuteNoneQuery(sql, mConn, null, null, ref ErrorMessage);
                ret = ErrorMessage.Length == 0 ? true : false;
            }
            catch
            { }
            return ret;
        }
        #endregion

        #endregion

        #region FileTransfer表操作
        #region 插入FileTransfer数据
		/// <summary>
		/// Adds one record per identity: if a row with the same Identity exists, the method returns
		/// false without writing. The column list and value list are built in parallel, each part
		/// prefixed with a comma that TrimStart removes from the front, giving for example
		/// Identity,Type,... and 'id','1',.... Every value is inlined as a quoted literal. Name,
		/// Body, Save_Path and Url are DES-encrypted first, and times become numbers through
		/// GetNumberTime.
		/// </summary>
		public bool InsertFileTransfer(TaskInfo info) {
			string sql = string.Format("select * from [FileTransfer] where Identity='{0}';", EscapeSqlValue(info.Identify));
			var dt = SqlClass.ExecuteSQL(sql, mConn);
			if (dt != null && dt.Rows.Count > 0) return false;//已经存在不用再插入

			string ErrorMessage = string.Empty;
			const string insertLogSql =
			   "insert into [FileTransfer]({0}) values({1});\r\n";
			System.Text.StringBuilder sb = new System.Text.StringBuilder(100);
			System.Text.StringBuilder values = new System.Text.StringBuilder(100);
			string strSql = string.Empty;

			// This insert runs on its own connection to the same file rather than on mConn, and
			// that connection is closed and disposed below when it is still open.
			SqliteConnection conn = SqlClass.CreateConnectionFromFile(this.mAirFileTransferDBFile);
			try {
				sb.Length = 0;
				values.Length = 0;

				sb.Append(",Identity");
				values.Append(",'" + EscapeSqlValue(info.Identify) + "'");

				sb.Append(",Type");
				values.Append(",'" + (int)info.Type + "'");

				sb.Append(",Name");
				values.Append(",'" + Common.EncryptDES(info.FileName, mDesKey, mDesKey) + "'");

				sb.Append(",Body");
				values.Append(",'" + Common.EncryptDES(info.Body, mDesKey, mDesKey) + "'");

				sb.Append(",State");
				values.Append(",'" + info.GetState() + "'");

				sb.Append(",Create_Time");
				values.Append(",'" + GetNumberTime(info.CreateTime) + "'");

				sb.Append(",Completed_Time");
				values.Append(",'" + GetNumberTime(info.CompletedTime) + "'");

				sb.Append(",Save_Path");
				values.Append(",'" + Common.EncryptDES(info.FilePath, mDesKey, mDesKey) + "'");

				sb.Append(",Url");
				values.Append(",'" + Common.EncryptDES(info.Url, mDesKey, mDesKey) + "'");

				sb.Append(",IsCloud");
				values.Append(",'" + ((info.IsCloud) ? 1 : 0) + "'");

				sb.Append(",CloudType");
				values.Append(",'" + EscapeSqlValue(info.CloudType) + "'");

				sb.Append(",CloudKey");
				values.Append(",'" + EscapeSqlValue(info.CloudKey) + "'");

				sb.Append(",CloudToken");
				values.Append(",'" + EscapeSqlValue(info.CloudToken) + "'");

				sb.Append(",Resource_Size");
				values.Append(",'" + info.FileSize + "'");

				// Receive_Size, Commit and AuthCostTime start at zero; UpdateFileTransfer and
				// UpdateFileTransferCommit change them later.
				sb.Append(",Receive_Size");
				values.Append(",'" + 0 + "'");

				sb.Append(",DeviceID");
				values.Append(",'" + EscapeSqlValue(info.Device.DeviceID) + "'");

				sb.Append(",'From'");
				// From records the origin: 3 for cloud, else 2 for a download, else 1.
				// InitTaskFromDataRow reads it back to set IsCloud and IsDownload.
				values.Append(",'" + (info.IsCloud ? 3 : (info.IsDownload ? 2 : 1)) + "'");

				sb.Append(",'Commit'");
				values.Append(",'" + 0 + "'");

				sb.Append(",'AuthCostTime'");
				values.Append(",'" + 0 + "'");

				sb.Append(",'Expire_Time'");
				values.Append(",'" + GetNumberTime(info.ExpireTime) + "'");

				strSql += string.Format(insertLogSql, sb.ToString().TrimStart(','), values.ToString().TrimStart(','));

				SqlClass.ExecuteNoneQuery(strSql, conn, null, null, ref ErrorMessage);
			} catch (Exception ex) {
				quameVik.CoreFoundation.Common.LogException(ex.Message, "AirHelper.AirFileTransferDB.InsertFileTransfer");
			}

			if (conn != null && conn.State == ConnectionState.Open) {
				conn.Close();
				conn.Dispose();
				conn = null;
			}
			sb = null;
			values = null;
			return string.IsNullOrEmpty(ErrorMessage) ? true : false;
		}

		/// <summary>
		/// Also keeps the task's cloud ID and where it came from (TransferFrom), which
		/// ExistsCloudID and DeleteNearbyTransfers look up. The table keeps no time-line flag:
		/// whether a time is shown beside the record is decided by the page from the stored times,
		/// so showTime is not written.
		/// </summary>
		public bool InsertFileTransfer(TaskInfo info, bool showTime) {
			// A duplicate identity returns false here, so the extra columns are written only for a
			// newly inserted row. The update runs on mConn, after the insert's own connection is
			// closed.
			if (!InsertFileTransfer(info)) return false;
			return ExecuteWithParameters("update [FileTransfer] set CloudID=@CloudID, TransferFrom=@TransferFrom where Identity=@Identity;",
				new SqliteParameter("@CloudID", info.CloudID), new SqliteParameter("@TransferFrom", (int)info.TransferFrom), new SqliteParameter("@Identity", info.Identify ?? string.Empty)) >= 0;
		}

		/// <summary>
		/// Whether a record of the device already holds the cloud file with this ID.
		/// </summary>
		public bool ExistsCloudID(string deviceId, string cloudId) {
			try {
				using (SqliteCommand cmd = mConn.CreateCommand()) {
					cmd.CommandText = "select count(*) from [FileTransfer] where DeviceID=@DeviceID and CloudID=@CloudID;";
					cmd.Parameters.AddWithValue("@DeviceID", deviceId);
					// cloudId must be numeric text; a non-numeric value throws, is logged, and the
					// method returns false.
					cmd.Parameters.AddWithValue("@CloudID", Convert.ToInt32(cloudId));
					return Convert.ToInt32(cmd.ExecuteScalar()) > 0;
				}
			} catch (Exception ex) {
				Common.Log(ex.ToString(), "AirHelper.AirFileTransferDB.ExistsCloudID");
			}
			return false;
		}

		/// <summary>
		/// Deletes every record of a transfer with a nearby device.
		/// </summary>
		public bool DeleteNearbyTransfers() {
			// Matches the TransferFrom column set by the two-argument InsertFileTransfer, not the
			// From column. Any result from zero up, including no row deleted, counts as success.
			return ExecuteWithParameters("delete from [FileTransfer] where TransferFrom=@TransferFrom;",
				new SqliteParameter("@TransferFrom", (int)AirTransferFrom.Nearby)) >= 0;
		}

		/// <summary>
		/// Adds the CloudID and TransferFrom columns to a table made without them.
		/// </summary>
		void Check_Columns() {
			var columns = new List<string>();
			DataTable dt = SqlClass.ExecuteSQL("PRAGMA table_info([FileTransfer]);", mConn);
			if (dt != null) {
				foreach (DataRow dr in dt.Rows) columns.Add(dr["name"].ToString());
			}
			// Both added columns default to 0, so rows made before the change read as CloudID 0
			// and TransferFrom 0.
			string error = string.Empty;
			if (!columns.Contains("CloudID"))
				SqlClass.ExecuteNoneQuery("ALTER TABLE [FileTransfer] ADD COLUMN [CloudID] INTEGER DEFAULT 0;", mConn, null, null, ref error);
			if (!columns.Contains("TransferFrom"))
				SqlClass.ExecuteNoneQuery("ALTER TABLE [FileTransfer] ADD COLUMN [TransferFrom] INTEGER DEFAULT 0;", mConn, null, null, ref error);
		}

		/// <summary>
		/// The count of changed rows, or -1 when the statement fails.
		/// </summary>
		int ExecuteWithParameters(string sql, params SqliteParameter[] paras) {
			// Runs on mConn with the given parameters bound. Any error text is logged, and the
			// count from ExecuteNoneQuery is passed back as it is.
			string error = string.Empty;
			int ret = SqlClass.ExecuteNoneQuery(sql, mConn, paras, null, ref error);
			if (error.Length > 0)
				Common.Log(error, "AirHelper.AirFileTransferDB.ExecuteWithParameters");
			return ret;
		}
        #endregion

        #region 更新FileTransfer数据
		/// <summary>
		/// Updates the progress fields of an existing row, matched by Identity. State,
		/// Completed_Time, Receive_Size and AuthCostTime are always written. The cloud fields are
		/// written only for a cloud task, and Expire_Time only for a completed cloud upload
		/// (IsCloud, not IsDownload, Status Completed). Name, Body, path and Url are never
		/// rewritten here. Returns true when no error text came back.
		/// </summary>
		public bool UpdateFileTransfer(TaskInfo taskInfo) {
			string ErrorMessage = string.Empty;
			try {
				const string updateSql =
				   "update [FileTransfer] set {0} where Identity='{1}';\r\n";
				System.Text.StringBuilder sb = new System.Text.StringBuilder(100);

				sb.Length = 0;
				sb.Append(string.Format("State='{0}', Completed_Time='{1}', Receive_Size='{2}'",
					taskInfo.GetState().ToString(), GetNumberTime(taskInfo.CompletedTime).ToString(),
					taskInfo.ProgressSize.ToString()));
				if (taskInfo.IsCloud) {
					sb.Append(string.Format(", IsCloud='{0}', CloudType='{1}', CloudKey='{2}', CloudToken='{3}'",
						(taskInfo.IsCloud) ? "1" : "0", EscapeSqlValue(taskInfo.CloudType), EscapeSqlValue(taskInfo.CloudKey), EscapeSqlValue(taskInfo.CloudToken)));
				}
				sb.Append(string.Format(", AuthCostTime='{0}'", taskInfo.AuthCostTime));
				if (taskInfo.IsCloud && !taskInfo.IsDownload && taskInfo.Status == TaskStatusEnum.Completed)
					sb.Append(string.Format(", Expire_Time='{0}'", GetNumberTime(taskInfo.ExpireTime)));

				// The identity goes through SQLite3Class.ReplaceSqlStr, not EscapeSqlValue, before
				// it is inlined.
				string strSql = string.Format(updateSql, sb.ToString(), SQLite3Class.ReplaceSqlStr(taskInfo.Identify));
				SqlClass.ExecuteNoneQuery(strSql, mConn, null, null, ref ErrorMessage);
			} catch (Exception ex) {
				quameVik.CoreFoundation.Common.LogException(ex.ToString(), "Airhelper.AirFileTransferDB.UpdateFileTransfer");
			}
			return string.IsNullOrEmpty(ErrorMessage) ? true : false;
		}
        #endregion

        #region 自动化 接完成任务进度条撤销
        /// <summary>
        /// Sets Commit to 1 for one identity; GetFileTransfersNotCommit lists only rows still at 0.
        /// Commit is quoted because it is an SQL keyword.
        /// </summary>
        public bool UpdateFileTransferCommit(string identity)
        {
            string ErrorMessage = string.Empty;
            try
            {
                const string updateSql =
                   "update [FileTransfer] set 'Commit'=1 where Identity='{0}';\r\n";

                string strSql = string.Format(updateSql, SQLite3Class.ReplaceSqlStr(identity));
                SqlClass.ExecuteNoneQuery(strSql, mConn, null, null, ref ErrorMessage);
            }
            catch (Exception ex)
            {
                quameVik.CoreFoundation.Common.Log(ex.ToString(), "AirHelper.AirFileTransferDB.UpdateFileTransferCommit");
            }
            return string.IsNullOrEmpty(ErrorMessage) ? true : false;
        }
        #endregion

        #region 删除FileTransfer数据
        /// <summary>
        /// Removes the row with this identity through mConn. A missing identity deletes nothing and
        /// still returns true as long as no error text came back.
        /// </summary>
        public bool DeleteFileTransfer(string identity)
        {
            string ErrorMessage = string.Empty;
            try
            {
                const string deleteSql =
                   "delete from [FileTransfer] where Identity='{0}';\r\n";

                string strSql = string.Format(deleteSql, SQLite3Class.ReplaceSqlStr(identity));
                SqlClass.ExecuteNoneQuery(strSql, mConn, null, null, ref ErrorMessage);
            }
            catch (Exception ex)
            {
                quameVik.CoreFoundation.Common.Log(ex.ToString(), "AirHelper.AirFileTransferDB.DeleteFileTransfer");
            }
            return string.IsNullOrEmpty(ErrorMessage) ? true : false;
        }
        #endregion

        #region 获取FileTransfers

        /// <summary>
        /// Pages backwards through history. WHERE 1=1 lets each optional filter start with AND; an
        /// empty DeviceID means all devices, and a non-empty date keeps only rows with Create_Time
        /// below it. The query takes the newest limit rows, then the list is reversed so the caller
        /// gets them oldest first. For example, limit 20 yields the 20 newest matching rows with
        /// the latest last. Each row is built with the given device.
        /// </summary>
        public List<TaskInfo> GetFileTransfersWithDate(AirDevice device, string date, int limit)
        {
            var list = new List<TaskInfo>();
            const string txtSql = "SELECT * FROM [FileTransfer] {0} order by Create_Time desc limit {1};";
            System.Text.StringBuilder sb = new System.Text.StringBuilder("WHERE 1=1 ");

            if (device.DeviceID.Length > 0)
            {
                sb.Append(string.Format(" AND DeviceID='{0}'", EscapeSqlValue(device.DeviceID)));
            }

            if (!string.IsNullOrEmpty(date))
            {
                sb.Append(string.Format(" AND Create_Time<'{0}'", EscapeSqlValue(date)));
            }

            DataTable dt = SqlClass.ExecuteSQL(string.Format(txtSql, sb.ToString(), limit), mConn);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    list.Add(InitTaskFromDataRow(dr, device));
                }
            }
            list.Reverse();
            return list;
        }

        /// <summary>
        /// Older history below the records already shown: the records get TaskIndex values counting
        /// down from minTaskIndex, the newest at minTaskIndex - 1.
        /// </summary>
        public List<TaskInfo> GetFileTransfersWithDate(AirDevice device, string date, int limit, long minTaskIndex)
        {
            // Example: three rows and minTaskIndex 100 get TaskIndex 97, 98 and 99 in list order,
            // so the newest, last after the reverse, sits just below the records already shown.
            var list = GetFileTransfersWithDate(device, date, limit);
            for (int i = 0; i < list.Count; i++)
            {
                list[i].TaskIndex = minTaskIndex - (list.Count - i);
            }
            return list;
        }

        /// <summary>
        /// Number of records of the device; 0 when the query fails.
        /// </summary>
        public int GetFileTransferCount(string deviceId)
        {
            int count = 0;
            try
            {
                using (SqliteCommand cmd = mConn.CreateCommand())
                {
                    cmd.CommandText = "SELECT COUNT(*) FROM [FileTransfer] WHERE DeviceID=@DeviceID;";
                    cmd.Parameters.AddWithValue("@DeviceID", deviceId);
                    count = Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
            catch (Exception ex)
            {
                Common.Log(ex.ToString(), "AirHelper.AirFileTransferDB.GetFileTransferCount");
            }
            return count;
        }

        /// <summary>
        /// 获取断网数据
        /// </summary>
        /// <returns></returns>
        public List<TaskInfo> GetFileTransfersNotCommit()
        {
            // Selects rows whose Commit is still 0 and whose Type is 1, newest first. No device is
            // passed, so InitTaskFromDataRow gives each task a placeholder device carrying the
            // row's DeviceID.
            var list = new List<TaskInfo>();
            const string txtSql = "SELECT * FROM [FileTransfer] where \"Commit\"=0 and Type=1 order by Create_Time desc;";

            DataTable dt = SqlClass.ExecuteSQL(txtSql, mConn);
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    list.Add(InitTaskFromDataRow(dr, null));
                }
            }
            return list;
        }
        #endregion

        #region 修复任务状态
        /// <summary>
        /// Marks unfinished records as failed. By the mapping in InitTaskFromDataRow, state 1 is
        /// Start, 4 is Connecting, 6 is Wait and 0 falls to the default Wait, while 2 reads back as
        /// Failed. States 7 and 8 are not touched.
        /// </summary>
        public bool RepairFileTransferState()
        {
            string ErrorMessage = string.Empty;
            string strSql = "update [FileTransfer] set State=2 where State=0 or State=1 or State=4 or State=6;";
            SqlClass.ExecuteNoneQuery(strSql, mConn, null, null, ref ErrorMessage);
            return string.IsNullOrEmpty(ErrorMessage) ? true : false;
        }
        #endregion
        #region 初始化任务实体
		/// <summary>
		/// Rebuilds a TaskInfo from a row, decrypting the four encrypted text fields and turning
		/// stored numbers back into local times, with a default given to Common.GetValue for each
		/// cell. An exception is logged, and the task is returned with whatever fields were filled
		/// before it.
		/// </summary>
		private TaskInfo InitTaskFromDataRow(DataRow dr, AirDevice device) {
			TaskInfo task = new TaskInfo();
			try {
				task.Identify = Common.GetValue<string>(dr["Identity"], string.Empty);
				task.Type = (TaskTypeEnum)Common.GetValue<int>(dr["Type"], 0);
				task.FileName = Common.DecryptDES(Common.GetValue<string>(dr["Name"], string.Empty), mDesKey, mDesKey);
				task.Body = Common.DecryptDES(Common.GetValue<string>(dr["Body"], string.Empty), mDesKey, mDesKey);
				task.CreateTime = GetNormalTime(Common.GetValue<long>(dr["Create_Time"], 0));
				task.CompletedTime = GetNormalTime(Common.GetValue<long>(dr["Completed_Time"], 0));
				task.FilePath = Common.DecryptDES(Common.GetValue<string>(dr["Save_Path"], string.Empty), mDesKey, mDesKey);
				task.Url = Common.DecryptDES(Common.GetValue<string>(dr["Url"], string.Empty), mDesKey, mDesKey);
				task.FileSize = Common.GetValue<long>(dr["Resource_Size"], 0);
				task.ProgressSize = Common.GetValue<long>(dr["Receive_Size"], 0);
				task.CloudType = Common.GetValue<string>(dr["CloudType"], string.Empty);
				task.CloudKey = Common.GetValue<string>(dr["CloudKey"], string.Empty);
				task.CloudToken = Common.GetValue<string>(dr["CloudToken"], string.Empty);
				task.ExpireTime = GetNormalTime(Common.GetValue<long>(dr["Expire_Time"], 0));

				// IsCloud starts from its own column, then From can override it: 3 forces a cloud
				// task and makes it a download when Url is not empty, 2 marks a download, and
				// other values leave IsDownload unchanged.
				var cloud = Common.GetValue<int>(dr["IsCloud"], 0);
				task.IsCloud = cloud == 1;

				var from = Common.GetValue<int>(dr["From"], 0);
				if (from == 3) {
					task.IsCloud = true;
					if (!string.IsNullOrEmpty(task.Url)) task.IsDownload = true;
				} else if (from == 2)
					task.IsDownload = true;
				TaskStatusEnum status = TaskStatusEnum.Wait;
				int state = Common.GetValue<int>(dr["State"], 0);
				// Unknown states, 0 and 7 keep the Wait default; 8 also reads as Wait but marks
				// the task as a download.
				switch (state) {
					case 1: status = TaskStatusEnum.Start; break;
					case 2: status = TaskStatusEnum.Failed; break;
					case 3: status = TaskStatusEnum.Completed; break;
					case 4: status = TaskStatusEnum.Connecting; break;
					case 5: status = TaskStatusEnum.Cancel; break;
					case 6: status = TaskStatusEnum.Wait; break;
					case 7: break;
					case 8: status = TaskStatusEnum.Wait; task.IsDownload = true;  break;
				}
				task.Status = status;
				// A directory task allows retry only when it is not a cloud task.
				if (task.Type == TaskTypeEnum.Directory) {
					task.IsDirectory = true;
					task.AllowsRetry = !task.IsCloud;
				}
				// With no device given, a placeholder named UnKnow holds the row's DeviceID.
				var d = device;
				if (d == null) {
					d = new AirDevice();
					d.DeviceID = Common.GetValue<string>(dr["DeviceID"], string.Empty);
					d.Name = "UnKnow";
				}
				task.Device = d;
			} catch (Exception ex) {
				Common.Log(ex.ToString(), "AirHelper.AirFileTransferDB.InitTaskFromDataRow.ex");
			}
			return task;
		}
        #endregion

        /// <summary>
        /// Turns a DateTime into the number stored in the time columns through
        /// DateTimeHelper.CurrentTimeMilliseconds; GetNormalTime reverses it.
        /// </summary>
        private long GetNumberTime(DateTime dt)
        {
            return DateTimeHelper.CurrentTimeMilliseconds(dt);
        }

        /// <summary>
        /// Reads a stored number with DateTimeHelper.FromMilliseconds and converts the result to
        /// the local time zone.
        /// </summary>
        private DateTime GetNormalTime(long seconds)
        {
            return DateTimeHelper.FromMilliseconds(seconds).ToLocalTime();
        }

        /// <summary>
        /// Doubles each single quote so the text stays inside a quoted SQL literal, and turns null
        /// into an empty string; for example, it's becomes it''s.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? string.Empty : value.Replace("'", "''");
        }

        #endregion
    }
}
