/*
 * Keeps a per-day log of JSON strings in a DataSet with one auto-numbered table, loaded from and
 * saved to a file named for the current day. A single shared instance is created lazily; AddRow
 * appends rows under a lock, SaveDataTable writes the whole DataSet to disk, and RemoveExpireLogs
 * deletes day files more than seven days old. Rows only reach disk when SaveDataTable is called.
 */
using System;
using System.Data;
using System.IO;
using quameVik.CoreFoundation;

namespace GarroVik
{
	public class AirLogDB
	{
		/// <summary>
		/// Created once by GetInstance; every caller shares this instance and its DataSet.
		/// </summary>
		private static AirLogDB instance = null;
		private static readonly object locker = new object();
		private static readonly object lockerDataTable = new object();
		private DataSet mDataSet;
		private DataTable mDataTable;
		private string mFolder = Folder.UELogFolder;
		
		
		
		/// <summary>
		/// Loads the current day's file if present, otherwise starts empty. The table is reused
		/// when the loaded DataSet already has it and built fresh otherwise, so both paths leave
		/// the same two-column layout.
		/// </summary>
		private AirLogDB()
		{
			try
			{
				if (!Directory.Exists(this.mFolder))
				{
				   Directory.CreateDirectory(this.mFolder);
				}
				if (File.Exists(this.mDBFile))
				{
					this.mDataSet = Common.Deserialize<DataSet>(this.mDBFile);
				}
				if (this.mDataSet == null)
				{
					this.mDataSet = new DataSet();
				}
				if (this.mDataSet.Tables["WebOperateInfo"] != null)
				{
					this.mDataTable = this.mDataSet.Tables["WebOperateInfo"];
				}
				else
				{
					this.mDataTable = new DataTable();
					this.mDataTable.TableName = "WebOperateInfo";
					// RowID starts at 1 and rises by 1 per row, giving each row an id that the
					// delete branch of AddOrDeleteRow matches on.
					DataColumn column = new DataColumn("RowID");
					column.DataType = Type.GetType("System.Int32");
					column.AutoIncrement = true;
					column.AutoIncrementSeed = 1L;
					column.AutoIncrementStep = 1L;
					this.mDataTable.Columns.Add(column);
					this.mDataTable.Columns.Add("Json", Type.GetType("System.String"));
					this.mDataSet.Tables.Add(this.mDataTable);
				}
				return;
			}
			catch
			{
				return;
			}
		}
		
		/// <summary>
		/// The name is rebuilt on each access, so a save after the date changes goes to the new
		/// day's file rather than the one loaded at startup.
		/// </summary>
		private string mDBFile
		{
			get
			{
				return (this.mFolder + DateTime.Now.ToString("yyyyMMdd") + ".dll");
			}
		}
		
		
		/// <summary>
		/// Double-checked locking: the outer check skips the lock once the instance exists, and the
		/// inner check stops two racing threads from both constructing it.
		/// </summary>
		public static AirLogDB GetInstance()
		{
			if (instance == null)
			{
				lock (locker)
				{
					if (instance == null)
					{
						instance = new AirLogDB();
					}
				}
			}
			return instance;
		}

		public static AirLogDB Shares { get { return GetInstance(); } }
		
		/// <summary>
		/// The row is only held in memory here; it is persisted on the next SaveDataTable.
		/// </summary>
		public void AddRow(string strJson)
		{
			try
			{
				DataRow row = this.mDataTable.NewRow();
				row["Json"] = strJson;
				DataRow[] rows = new DataRow[] { row };
				this.AddOrDeleteRow(rows, true);
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString(), "AddRow");
			}
		}
		
		public void RemoveExpireLogs()
		{
			try
			{
				DirectoryInfo info = new DirectoryInfo(this.mFolder);
				if (info.Exists)
				{
					FileInfo[] files = info.GetFiles();
					foreach (FileInfo info2 in files)
					{
						try
						{
							string s = info2.Name.Replace(".dll", string.Empty);
							DateTime time = DateTime.ParseExact(s, "yyyyMMdd", null);
							// The file date parses to midnight, so a day-D file is kept through
							// day D+6 and deleted from just after midnight on day D+7. Names that
							// are not eight-digit dates throw, are logged, and the loop moves on.
							if ((DateTime.Now - time).TotalDays > 7.0)
							{
								info2.Delete();
							}
						}
						catch (Exception ex)
						{
							Common.LogException(ex.ToString());
						}
					}
				}
			}
			catch (Exception ex)
			{
				Common.LogException(ex.ToString());
			}
		}
		
		/// <summary>
		/// All table changes go through this lock so concurrent AddRow calls do not corrupt the row
		/// collection.
		/// </summary>
		private void AddOrDeleteRow(DataRow[] rows, bool IsAdd)
		{
			lock (lockerDataTable)
			{
				try
				{
					int index;
					if (IsAdd)
					{
						foreach (DataRow row in rows)
						{
							this.mDataTable.Rows.Add(row);
						}
					}
					else
					{
						// Each given row removes at most one table row: the scan runs from the end
						// and stops at the first RowID match.
						index = 0;
						while (index < rows.Length)
						{
							for (int j = this.mDataTable.Rows.Count - 1; j >= 0; j--)
							{
								if (this.mDataTable.Rows[j]["RowID"].ToString() == rows[index]["RowID"].ToString())
								{
									this.mDataTable.Rows.RemoveAt(j);
									break;
								}
							}
							index++;
						}
					}
					rows = null;
				}
				catch (Exception ex)
				{
					Common.LogException("AddOrDeleteRow" + ex.ToString());
				}
			}
		}
		
		/// <summary>
		/// Serialization errors are swallowed, so a failed save leaves the rows only in memory.
		/// </summary>
		public void SaveDataTable()
		{
			try
			{
				Common.Serialize(this.mDBFile, this.mDataSet);
			}
			catch
			{
			}
		}
	}
}
