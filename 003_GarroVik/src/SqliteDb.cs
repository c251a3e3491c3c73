using System;
using System.IO;
using Mono.Data.Sqlite;
using Serilog;

namespace GarroVik
{
	/// <summary>
	/// The verify items kept by phone number in VerifyItem.db: FindVerifyItem gives the stored "code,..." value
	/// of a phone, or null.
	/// </summary>
	public class SqliteDb
	{
		private static SqliteDb instance = null;
		private static readonly object locker = new object();

		private readonly string mDbFile = Path.Combine(quameVik.CoreFoundation.Folder.DocumentFolder, "VerifyItem.db");
		private SqliteConnection mConn;

		private SqliteDb()
		{
			try
			{
				mConn = new SqliteConnection(string.Format("Data Source={0}", mDbFile));
				mConn.Open();
				using (var cmd = mConn.CreateCommand())
				{
					cmd.CommandText = "CREATE TABLE IF NOT EXISTS [VerifyItem] ([phone] TEXT PRIMARY KEY, [value] TEXT);";
					cmd.ExecuteNonQuery();
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SqliteDb");
			}
		}

		public static SqliteDb GetInstance()
		{
			lock (locker)
			{
				if (instance == null)
				{
					instance = new SqliteDb();
				}
				return instance;
			}
		}

		public string FindVerifyItem(string phone)
		{
			try
			{
				lock (locker)
				{
					using (var cmd = mConn.CreateCommand())
					{
						cmd.CommandText = "SELECT [value] FROM [VerifyItem] WHERE [phone] = @phone;";
						cmd.Parameters.AddWithValue("@phone", phone);
						return cmd.ExecuteScalar() as string;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "SqliteDb FindVerifyItem");
				return null;
			}
		}
	}
}
