/*
 * Process-wide store of JSON records held in a DataSet table named WebOperateInfo, loaded from a
 * serialized file in the cache folder when the singleton is first created. Each record gets an
 * auto-incremented RowID. AddRow appends a record, GetAllRow copies the current rows into an
 * array, and DeleteRow removes rows whose RowID matches. Adds, deletes and snapshots all take the
 * same static lock.
 */
using System;
using System.Data;
using GarroVik;
namespace quameVik.CoreFoundation
{
    public class ActionCollectDB
    {
        private DataSet mDataSet;
        private DataTable mDataTable;

        /// <summary>
        /// The field initializer runs before the constructor, so Folder.CacheFolder is read when
        /// the first GetInstance call creates the instance.
        /// </summary>
        private string mDBFile = Folder.CacheFolder + @"/cache.log.dll";

        private ActionCollectDB()
        {
            try
            {
                if (System.IO.File.Exists(mDBFile))
                {
                    mDataSet = Common.Deserialize<DataSet>(mDBFile);
                }

                // A null deserialization result, like a missing file, leads to a fresh empty
                // DataSet.
                if (mDataSet == null)
                {
                    mDataSet = new System.Data.DataSet();
                }

                // A loaded table is reused as it is, with its columns, rows and auto-increment
                // state.
                if (mDataSet.Tables["WebOperateInfo"] != null)
                {
                    mDataTable = mDataSet.Tables["WebOperateInfo"];
                }
                else
                {
                    mDataTable = new DataTable();
                    mDataTable.TableName = "WebOperateInfo";

                    DataColumn tmp = new DataColumn("RowID");
                    tmp.DataType = System.Type.GetType("System.Int32");
                    // RowID starts at 1 and rises by 1. NewRow assigns the value, so a row gets
                    // its id when it is created, not when it is added to the table.
                    tmp.AutoIncrement = true;
                    tmp.AutoIncrementSeed = 1;
                    tmp.AutoIncrementStep = 1;
                    mDataTable.Columns.Add(tmp);

                    mDataTable.Columns.Add("Json", System.Type.GetType("System.String"));

                    mDataSet.Tables.Add(mDataTable);
                }
            }
            catch (Exception)
            {
            }
        }

        private static ActionCollectDB instance = null;
        private static readonly object locker = new object();
        public static ActionCollectDB GetInstance()
        {
            // The unlocked check avoids taking the lock once the instance exists; the second check
            // inside the lock stops two threads that both passed the first check from each
            // building one.
            if (instance == null)
            {
                lock (locker)
                {
                    if (instance == null)
                        instance = new ActionCollectDB();
                }
            }
            return instance;
        }

        public int GetCount()
        {
            return mDataTable.Rows.Count;
        }

        public System.Data.DataRow[] GetAllRow()
        {
            lock (lockerDataTable)
            {
                int rowsCount = mDataTable.Rows.Count;
                // The row references are copied into a new array, so callers can iterate it while
                // other threads add or remove rows; the elements are still the live DataRow
                // objects.
                DataRow[] rows = new DataRow[rowsCount];
                for (int i = 0; i < rowsCount; i++)
                {
                    rows[i] = mDataTable.Rows[i];
                }

                return rows;
            }
        }

        public void AddRow(string strJson)
        {
            try
            {
                DataRow rowtmp;
                lock (lockerDataTable)
                    rowtmp = mDataTable.NewRow();
                rowtmp["Json"] = strJson;
                DataRow[] rows = new DataRow[1];
                rows[0] = rowtmp;

                this.AddOrDeleteRow(rows, true);
            }
            catch (Exception ex)
            {
                GarroVik.Log.Warning(ex, "AddRow");
            }
        }

        public void DeleteRow(DataRow[] rows)
        {
            // Null or empty input does nothing.
            if (rows == null || rows.Length == 0)
                return;
            this.AddOrDeleteRow(rows, false);
        }

        private static readonly object lockerDataTable = new object();
        private void AddOrDeleteRow(DataRow[] rows, bool IsAdd)
        {
            lock (lockerDataTable)
            {
                try
                {
                    if (IsAdd)
                    {
                        foreach (DataRow addRows in rows)
                        {
                            mDataTable.Rows.Add(addRows);
                        }
                    }
                    else
                    {
                        for (int i = 0; i < rows.Length; i++)
                        {
                            // The table is scanned from the end, and only the first row with the
                            // same RowID text is removed, so each passed row removes at most one
                            // table row. Passed rows with no match are ignored, and the cost grows
                            // with the number of passed rows times the table size.
                            for (int j = mDataTable.Rows.Count - 1; j >= 0; j--)
                            {
                                if (mDataTable.Rows[j]["RowID"].ToString() ==
                                  rows[i]["RowID"].ToString())
                                {
                                    mDataTable.Rows.RemoveAt(j);
                                    break;
                                }
                            }
                        }
                    }

                    rows = null;
                }
                catch (Exception ex)
                {
                    // Rows added or removed before a failure stay that way, because the loop is
                    // not rolled back.
                    GarroVik.Log.Warning(ex, "AddOrDeleteRow");
                }
            }
        }
    }
}
