/*
 * Holds two unrelated parts. FrameParseState is the base for the WebSocket frame parsing states:
 * it keeps one shared instance of each state, and each state passes the frame on to the next with
 * the count of bytes consumed so far. SqlClass and SQLite3Class give the same helper set over the
 * Mono.Data.Sqlite and System.Data.SQLite providers. Their helpers catch exceptions and report the
 * text through errMsg. Failure is signalled by null, -1 or, for SQLite3Class.ExecuteSQL, an empty
 * table.
 */
using System;
using System.Data;
using System.Data.SQLite;
using Mono.Data.Sqlite;
using WebSocket4Net.Protocol;
using ParserContracts;
using FrameHeaderStates;
using ExtendedLengthStates;
using MaskKeyStates;
using PayloadStates;

namespace FrameParsing
{
	/// <summary>
	/// The states shown keep no fields, so one shared instance of each can serve every frame; all
	/// progress lives in the WebSocketDataFrame passed in. The header and extended-length states
	/// reach their successors through the protected getters.
	/// </summary>
	internal abstract class FrameParseState : FrameState
	{
		private static FrameState headerState;

		private static FrameState extendedLengthState;

		private static FrameState maskKeyState;

		private static FrameState payloadState;

		/// <summary>
		/// Returns -1, with nextState set to the same state, when too few bytes are buffered.
		/// Otherwise it returns the count of buffered bytes past this frame's end, with nextState
		/// null once the frame is complete. A return of 0 with a non-null nextState means
		/// everything so far was consumed and that state waits for more.
		/// </summary>
		public abstract int ParseFrame(int offset, WebSocketDataFrame frame, out FrameState nextState);

		protected static FrameState ReadHeaderState()
		{
			return headerState;
		}

		private static void SetHeaderState(FrameState state)
		{
			headerState = state;
		}

		protected static FrameState GetExtendedLengthState()
		{
			return extendedLengthState;
		}

		private static void SetExtendedLengthState(FrameState state)
		{
			extendedLengthState = state;
		}

		protected static FrameState GetMaskKeyState()
		{
			return maskKeyState;
		}

		private static void SetMaskKeyState(FrameState state)
		{
			maskKeyState = state;
		}

		protected static FrameState GetPayloadState()
		{
			return payloadState;
		}

		private static void SetPayloadState(FrameState state)
		{
			payloadState = state;
		}

		/// <summary>
		/// Fills the four shared slots before any static member is used, so the getters hand out
		/// these instances.
		/// </summary>
		static FrameParseState()
		{
			SetHeaderState(new HeaderState());
			SetExtendedLengthState(new ExtendedLengthState());
			SetMaskKeyState(new MaskKeyState());
			SetPayloadState(new PayloadState());
		}

		protected FrameParseState()
		{
		}

		/// <summary>
		/// The public way to get the starting state for a new frame.
		/// </summary>
		public static FrameState GetHeaderState()
		{
			return ReadHeaderState();
		}
	}
}

namespace SeldeVia
{
	/// <summary>
	/// Helpers over Mono.Data.Sqlite that take a connection from the caller and never close it.
	/// </summary>
	public class SqlClass
	{
		/// <summary>
		/// Doubles single quotes so text can sit inside a quoted SQL literal, e.g. it's becomes
		/// it''s. Null or empty input gives an empty string.
		/// </summary>
		public static string ReplaceSqlStr(string sql)
		{
			if (string.IsNullOrEmpty(sql))
			{
				return string.Empty;
			}
			return sql.Replace("'", "''");
		}

		public static SqliteConnection CreateConnectionFromFile(string dbFile)
		{
			return SqlClass.CreateConnection(string.Format("data source={0}", dbFile));
		}

		/// <summary>
		/// Gives the same result as ReplaceSqlStr.
		/// </summary>
		public static string FormateSqlString(string sql)
		{
			if (string.IsNullOrEmpty(sql))
			{
				return "";
			}
			return sql.Replace("'", "''");
		}

		/// <summary>
		/// True only when the query ran and returned at least one row; a failed query gives false
		/// with errMsg set.
		/// </summary>
		public static bool CheckExistData(string sql, SqliteConnection conn, ref string errMsg)
		{
			DataTable dataTable = SqlClass.ExecuteSQL(sql, conn, ref errMsg);
			return dataTable != null && dataTable.Rows.Count > 0;
		}

		/// <summary>
		/// Drops the error text, so a null result is the only sign of failure.
		/// </summary>
		public static DataTable ExecuteSQL(string sql, SqliteConnection conn)
		{
			string errMsg = string.Empty;
			return SqlClass.ExecuteSQL(sql, conn, ref errMsg);
		}

		/// <summary>
		/// On failure it returns null rather than a partly filled table, and errMsg holds the full
		/// exception text.
		/// </summary>
		public static DataTable ExecuteSQL(string sql, SqliteConnection conn, ref string errMsg)
		{
			SqliteDataAdapter sqliteDataAdapter = null;
			DataTable dataTable = new DataTable("_0");
			DataTable result;
			try
			{
				sqliteDataAdapter = new SqliteDataAdapter(sql, conn);
				sqliteDataAdapter.Fill(dataTable);
				result = dataTable;
			}
			catch (Exception ex)
			{
				errMsg = ex.ToString();
				dataTable = null;
				result = dataTable;
			}
			finally
			{
				if (sqliteDataAdapter != null)
				{
					// The adapter is disposed on both the success and the failure path.
					sqliteDataAdapter.Dispose();
				}
			}
			return result;
		}

		public static DataSet ExecuteSqls(string sql, SqliteConnection conn)
		{
			string errMsg = string.Empty;
			return SqlClass.ExecuteSqls(sql, conn, ref errMsg);
		}

		/// <summary>
		/// Filling a DataSet adds one table per result set, so a batch of several SELECT statements
		/// yields several tables. Failure returns null with errMsg set.
		/// </summary>
		public static DataSet ExecuteSqls(string sql, SqliteConnection conn, ref string errMsg)
		{
			SqliteDataAdapter sqliteDataAdapter = null;
			DataSet ds = new DataSet();
			DataSet result;
			try
			{
				sqliteDataAdapter = new SqliteDataAdapter(sql, conn);
				sqliteDataAdapter.Fill(ds);
				result = ds;
			}
			catch (Exception ex)
			{
				errMsg = ex.ToString();
				ds = null;
				result = ds;
			}
			finally
			{
				if (sqliteDataAdapter != null)
				{
					sqliteDataAdapter.Dispose();
				}
			}
			return result;
		}

		/// <summary>
		/// Returns an opened connection, or null if construction or Open throws. The exception is
		/// swallowed, so callers must check for null.
		/// </summary>
		public static SqliteConnection CreateConnection(string connectionString)
		{
			SqliteConnection sqliteConnection = null;
			try
			{
				sqliteConnection = new SqliteConnection(connectionString);
				sqliteConnection.Open();
			}
			catch
			{
				try
				{
					// Clean-up after a failed Open. Any error while closing is ignored, so the
					// method still returns null.
					if (sqliteConnection != null && sqliteConnection.State == ConnectionState.Open)
					{
						sqliteConnection.Close();
					}
				}
				catch
				{
				}
				sqliteConnection = null;
			}
			return sqliteConnection;
		}

		/// <summary>
		/// The caller owns the returned reader and must close it; null with errMsg set signals
		/// failure.
		/// </summary>
		public static IDataReader ExecuteReader(string sql, SqliteConnection conn, ref string errMsg)
		{
			SqliteCommand sqliteCommand = null;
			IDataReader result;
			try
			{
				sqliteCommand = conn.CreateCommand();
				sqliteCommand.CommandText = sql;
				result = sqliteCommand.ExecuteReader();
			}
			catch (Exception ex)
			{
				errMsg = ex.ToString();
				result = null;
			}
			finally
			{
				if (sqliteCommand != null)
				{
					sqliteCommand.Dispose();
				}
			}
			return result;
		}

		public static int ExecuteNoneQuery(string sql, SqliteConnection conn)
		{
			string errMsg = string.Empty;
			return SqlClass.ExecuteNoneQuery(sql, conn, null, null, ref errMsg);
		}

		/// <summary>
		/// Returns the affected-row count, or -1 on any exception with errMsg set. Parameters are
		/// added as given, and the command joins the transaction when one is passed.
		/// </summary>
		public static int ExecuteNoneQuery(string sql, SqliteConnection conn, SqliteParameter[] paras, SqliteTransaction transaction, ref string errMsg)
		{
			int result = 0;
			SqliteCommand sqliteCommand = null;
			int result2;
			try
			{
				sqliteCommand = conn.CreateCommand();
				sqliteCommand.CommandText = sql;
				if (paras != null && paras.Length != 0)
				{
					foreach (SqliteParameter sqliteParameter in paras)
					{
						sqliteCommand.Parameters.Add(sqliteParameter);
					}
				}
				if (transaction != null)
				{
					sqliteCommand.Transaction = transaction;
				}
				result = sqliteCommand.ExecuteNonQuery();
				result2 = result;
			}
			catch (Exception ex)
			{
				result = -1;
				errMsg = ex.ToString();
				result2 = result;
			}
			finally
			{
				if (sqliteCommand != null)
				{
					sqliteCommand.Dispose();
				}
			}
			return result2;
		}
	}

	/// <summary>
	/// The same helpers over System.Data.SQLite, except that ExecuteSQL builds its table from a
	/// reader instead of an adapter.
	/// </summary>
	public sealed class SQLite3Class
	{
		public SQLite3Class()
		{
		}

		public static string FormateSqlString(string sql)
		{
			if (string.IsNullOrEmpty(sql))
			{
				return "";
			}
			return sql.Replace("'", "''");
		}

		public static bool CheckExistData(string sql, SQLiteConnection conn, ref string errMsg)
		{
			DataTable dataTable = SQLite3Class.ExecuteSQL(sql, conn, ref errMsg);
			return dataTable != null && dataTable.Rows.Count > 0;
		}

		public static DataTable ExecuteSQL(string sql, SQLiteConnection conn)
		{
			string errMsg = string.Empty;
			return SQLite3Class.ExecuteSQL(sql, conn, ref errMsg);
		}

		/// <summary>
		/// Never returns null. A reader failure yields an empty table with its text in errMsg; a
		/// later failure is written to the console and to errMsg, with the rows read so far.
		/// </summary>
		public static DataTable ExecuteSQL(string sql, SQLiteConnection conn, ref string errMsg)
		{
			DataTable dataTable = new DataTable("_0");
			try
			{
				SQLiteDataReader sqliteDataReader = SQLite3Class.ExecuteReader(sql, conn, ref errMsg);
				if (sqliteDataReader != null)
				{
					// Columns copy the reader's names and field types in order. For example, a
					// query that selects id and name gives two columns, id first.
					int fieldCount = sqliteDataReader.FieldCount;
					for (int i = 0; i < fieldCount; i++)
					{
						dataTable.Columns.Add(sqliteDataReader.GetName(i), sqliteDataReader.GetFieldType(i));
					}
					// BeginLoadData suspends notifications, index upkeep and constraint checks
					// while rows are added, and EndLoadData restores them.
					dataTable.BeginLoadData();
					// One buffer is reused for every row. Rows.Add copies its values into a new
					// row, so overwriting the buffer leaves earlier rows unchanged.
					object[] array = new object[fieldCount];
					while (sqliteDataReader.Read())
					{
						for (int j = 0; j < fieldCount; j++)
						{
							array[j] = sqliteDataReader[j];
						}
						dataTable.Rows.Add(array);
					}
					dataTable.EndLoadData();
					sqliteDataReader.Close();
					sqliteDataReader.Dispose();
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
				errMsg = ex.ToString();
			}
			return dataTable;
		}

		/// <summary>
		/// Works like SqlClass.CreateConnection, but the exception text goes to the console before
		/// null is returned.
		/// </summary>
		public static SQLiteConnection CreateConnection(string connectionString)
		{
			SQLiteConnection sqliteConnection = null;
			try
			{
				sqliteConnection = new SQLiteConnection(connectionString);
				sqliteConnection.Open();
			}
			catch (Exception ex)
			{
				Console.WriteLine(ex.ToString());
				try
				{
					if (sqliteConnection != null && sqliteConnection.State == ConnectionState.Open)
					{
						sqliteConnection.Close();
					}
				}
				catch
				{
				}
				sqliteConnection = null;
			}
			return sqliteConnection;
		}

		public static SQLiteConnection CreateConnectionFromFile(string dbFile)
		{
			return SQLite3Class.CreateConnection(string.Format("data source={0}", dbFile));
		}

		public static string ReplaceSqlStr(string sql)
		{
			if (string.IsNullOrEmpty(sql))
			{
				return string.Empty;
			}
			return sql.Replace("'", "''");
		}

		/// <summary>
		/// The caller owns the returned reader and must close it; null with errMsg set signals
		/// failure.
		/// </summary>
		public static SQLiteDataReader ExecuteReader(string sql, SQLiteConnection conn, ref string errMsg)
		{
			SQLiteCommand sqliteCommand = null;
			SQLiteDataReader result;
			try
			{
				sqliteCommand = conn.CreateCommand();
				sqliteCommand.CommandText = sql;
				result = sqliteCommand.ExecuteReader();
			}
			catch (Exception ex)
			{
				errMsg = ex.ToString();
				result = null;
			}
			finally
			{
				if (sqliteCommand != null)
				{
					sqliteCommand.Dispose();
				}
			}
			return result;
		}

		public static int ExecuteNoneQuery(string sql, SQLiteConnection conn)
		{
			string errMsg = string.Empty;
			return SQLite3Class.ExecuteNoneQuery(sql, conn, null, null, ref errMsg);
		}

		/// <summary>
		/// The transaction is typed as IDbTransaction but cast to SQLiteTransaction. Passing
		/// another provider's transaction throws inside the try and gives -1.
		/// </summary>
		public static int ExecuteNoneQuery(string sql, SQLiteConnection conn, SQLiteParameter[] paras, IDbTransaction transaction, ref string errMsg)
		{
			int result = 0;
			SQLiteCommand sqliteCommand = null;
			int result2;
			try
			{
				sqliteCommand = conn.CreateCommand();
				sqliteCommand.CommandText = sql;
				if (paras != null && paras.Length != 0)
				{
					foreach (SQLiteParameter sqliteParameter in paras)
					{
						sqliteCommand.Parameters.Add(sqliteParameter);
					}
				}
				if (transaction != null)
				{
					sqliteCommand.Transaction = (SQLiteTransaction)transaction;
				}
				result = sqliteCommand.ExecuteNonQuery();
				result2 = result;
			}
			catch (Exception ex)
			{
				result = -1;
				errMsg = ex.ToString();
				result2 = result;
			}
			finally
			{
				if (sqliteCommand != null)
				{
					sqliteCommand.Dispose();
				}
			}
			return result2;
		}
	}
}
