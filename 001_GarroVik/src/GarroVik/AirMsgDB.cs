using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Mono.Data.Sqlite;
using Serilog;

namespace GarroVik
{
	/// <summary>
	/// 服务器消息（系统消息、提醒、好友消息）的数据库。Rows are kept per account in AirMsg.db and
	/// come back oldest first; a message's PID is its row id.
	/// </summary>
	public class AirMsgDB : IDisposable
	{
		private static AirMsgDB instance = null;
		private static readonly object locker = new object();

		private readonly string mDbFile = Path.Combine(quameVik.CoreFoundation.Folder.DocumentFolder, "AirMsg.db");
		private SqliteConnection mConn;

		private AirMsgDB()
		{
			try
			{
				mConn = new SqliteConnection(string.Format("Data Source={0}", mDbFile));
				mConn.Open();
				using (var cmd = mConn.CreateCommand())
				{
					cmd.CommandText = @"CREATE TABLE IF NOT EXISTS [AirMsg] (
[id] INTEGER PRIMARY KEY AUTOINCREMENT,
[account_id] TEXT,
[from] TEXT,
[ptype] TEXT,
[content] TEXT,
[tag] TEXT,
[date] TEXT
);";
					cmd.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirMsgDB");
			}
		}

		/// <summary>
		/// AirMsgDB唯一实例
		/// </summary>
		public static AirMsgDB Instance
		{
			get
			{
				if (instance == null)
				{
					lock (locker)
					{
						if (instance == null)
						{
							instance = new AirMsgDB();
						}
					}
				}
				return instance;
			}
		}

		/// <summary>
		/// 增加消息；msg.PID is set to the new row's id.
		/// </summary>
		public bool InsertMsg(AirMsgBase msg)
		{
			try
			{
				lock (locker)
				{
					using (var cmd = mConn.CreateCommand())
					{
						cmd.CommandText = "INSERT INTO [AirMsg] ([account_id], [from], [ptype], [content], [tag], [date]) VALUES (@account_id, @from, @ptype, @content, @tag, @date); SELECT last_insert_rowid();";
						cmd.Parameters.AddWithValue("@account_id", msg.AccountID);
						cmd.Parameters.AddWithValue("@from", msg.From);
						cmd.Parameters.AddWithValue("@ptype", msg.PType);
						cmd.Parameters.AddWithValue("@content", msg.Content);
						cmd.Parameters.AddWithValue("@tag", msg.Tag);
						cmd.Parameters.AddWithValue("@date", msg.Date.ToString("o"));
						msg.PID = Convert.ToInt32(cmd.ExecuteScalar());
					}
				}
				return true;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirMsgDB.InsertMsg");
				return false;
			}
		}

		/// <summary>
		/// 该账号的全部消息，最早的在前
		/// </summary>
		public List<AirMsgBase> GetAllMsg(string accountId)
		{
			var list = new List<AirMsgBase>();
			try
			{
				lock (locker)
				{
					using (var cmd = mConn.CreateCommand())
					{
						cmd.CommandText = "SELECT [id], [account_id], [from], [ptype], [content], [tag], [date] FROM [AirMsg] WHERE [account_id] = @account_id ORDER BY [id]";
						cmd.Parameters.AddWithValue("@account_id", accountId);
						using (IDataReader reader = cmd.ExecuteReader())
						{
							while (reader.Read())
							{
								var msg = new AirMsgBase(null)
								{
									PID = Convert.ToInt32(reader["id"]),
									AccountID = reader["account_id"].ToString(),
									From = reader["from"].ToString(),
									PType = reader["ptype"].ToString(),
									Content = reader["content"].ToString(),
									Tag = reader["tag"].ToString(),
									NeedInsertToDb = false
								};
								DateTime date;
								if (DateTime.TryParse(reader["date"].ToString(), null, System.Globalization.DateTimeStyles.RoundtripKind, out date))
								{
									msg.Date = date;
								}
								list.Add(msg);
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirMsgDB.GetAllMsg");
			}
			return list;
		}

		/// <summary>
		/// 删除消息；true when a row with that id was deleted.
		/// </summary>
		public bool DeleteMsg(string id)
		{
			try
			{
				lock (locker)
				{
					using (var cmd = mConn.CreateCommand())
					{
						cmd.CommandText = "DELETE FROM [AirMsg] WHERE [id] = @id";
						cmd.Parameters.AddWithValue("@id", id);
						return cmd.ExecuteNonQuery() > 0;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirMsgDB.DeleteMsg");
				return false;
			}
		}

		/// <summary>
		/// 关闭数据库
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
			catch
			{
			}
		}
	}
}
