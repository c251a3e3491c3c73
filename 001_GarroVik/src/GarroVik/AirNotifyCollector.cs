/*
 * Queues phone notification records on disk and posts them in batches. AddNotify turns each
 * notification into a JSON string and appends it as a row to a DataTable named after the current
 * account and device, joined by '|'. Send walks the tables, wraps up to 50 rows of each in an
 * envelope and posts it through SendAppMsgStat. It removes those rows by RowID only when the post
 * succeeds, so a failed batch stays for a later call. The DataSet is read from mDBFile when the
 * single instance is built and written back only by Save; rows and tables are added or removed
 * only under lockerDataTable.
 */
using SeldeVia;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Collections.Generic;
using System.IO;
using WebSocket4Net;

namespace GarroVik
{
    public class AirNotifyCollector    
    {
        /// <summary>
        /// Reads back whatever Save last wrote. Any failure to read or deserialize is swallowed and
        /// the collector starts with an empty DataSet. mDBFile is already set here because field
        /// initializers run before the constructor body.
        /// </summary>
        private AirNotifyCollector()
        {
            try
            {
                if (File.Exists(mDBFile)) { mDataSet = Common.Deserialize<DataSet>(mDBFile); }
            }
            catch { }
            if (mDataSet == null) { mDataSet = new DataSet(); }
        }

        /// <summary>
        /// locker guards only creation of the single instance; lockerDataTable guards the table
        /// list and every row change.
        /// </summary>
        private static readonly object locker = new object();
        private static readonly object lockerDataTable = new object();
        private static AirNotifyCollector instance = null;
        private DataSet mDataSet = null;
        public static AirNotifyCollector GetInstance()
        {
            // The outer test skips the lock once the instance exists; the inner test stops two
            // threads that both saw null from building two collectors.
            if (instance == null)
            {
                lock (locker)
                {
                    if (instance == null) { instance = new AirNotifyCollector(); }
                }
            }
            return instance;
        }

        private string mDBFile = Folder.AppFolder + "AirNoty.log.dll";

        /// <summary>
        /// Ignores its argument and returns true whatever the batches' outcome.
        /// </summary>
        public bool Send(object obj)
        {
            Send();
            return true;
        }

        public void Send()
        {
            // Tables whose name does not split into exactly two parts on '|' are never sent and
            // never trimmed. A copy of the table list is taken under the lock, as AddNotify may
            // add a table meanwhile.
            DataTable[] tables;
            lock (lockerDataTable)
            {
                tables = new DataTable[mDataSet.Tables.Count];
                mDataSet.Tables.CopyTo(tables, 0);
            }
            foreach (DataTable dt in tables)
            {
                string[] split = dt.TableName.Split('|');
                if (split.Length == 2)
                {
                    string accountID = split[0];
                    string deviceID = split[1];
                    JsonObject jsonObj = new JsonObject();
                    jsonObj.Add("account_id", accountID);
                    jsonObj.Add("pc_device_id", deviceID);
                    jsonObj.Add("local_ip", Common.GetIPAddress());
                    jsonObj.Add("pc_os", "");
                    jsonObj.Add("pc_os_version", Common.GetMacOSVersion());
                    jsonObj.Add("network", 0);
                    jsonObj.Add("wifi_ssid", string.Empty);
                    jsonObj.Add("device_type", 3);
                    jsonObj.Add("unique_id", AirSocket.Shares.UniqueID);
                    JsonArray jsonArray = new JsonArray();
                    // Only the first 50 rows of a table are taken per call, so with 120 queued
                    // rows three successful Send calls are needed to empty the table.
                    DataRow[] rows = GetSendRows(dt);
                    foreach (var row in rows)
                    {
                        if (row != null)
                        {
                            // A row whose Json does not parse is left out of the batch; if none
                            // parse, nothing is posted and no row is removed.
                            JsonObject noty = JsonParser.ParseString(row["Json"].ToString());
                            if (noty != null) { jsonArray.Add(noty); }
                        }
                    }
                    if (jsonArray.Count > 0)
                    {
                        jsonObj.Add("data", jsonArray);
                        string data = jsonObj.ToSaveString();
                        bool result = SendAppMsgStat(data);
                        // The whole slice read by GetSendRows is removed, including rows that
                        // failed to parse; rows added after that read have their own RowID and
                        // stay queued.
                        if (result) { AddOrDeleteRow(dt, rows, false); }
                    }
                }
            }
        }

        /// <summary>
        /// Returns false on a non-1 response code, when an exception is thrown, or when the
        /// decrypted reply is not a success.
        /// </summary>
        public bool SendAppMsgStat(string strReq)
        {
            bool ret = false;
            try
            {
                // The request is encrypted before posting and the reply decrypted before it is
                // checked; a response code other than 1 skips decryption entirely.
                string strResult = AirHelper.GetEncryptString(strReq);
                ExecuteResult senddata_result = WebHelper.Share.PostDataForTextHtml(AirSetting.UrlAppMsgStat, strResult);
                if (senddata_result.Code == 1)
                {
                    ret = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(senddata_result.ToString()));
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "Airsocket.SendErrorStat");
                ret = false;
            }
            return ret;
        }

        public void AddNotify(AirNotify notify, int enType)
        {
            JsonObject jsonObj = new JsonObject();
            int typeNum = enType;
            jsonObj.Add("app", notify.ApkID);
            jsonObj.Add("msg_time", DateTimeHelper.ToUnixSeconds(notify.Date));
            jsonObj.Add("phone_sys_version", notify.Device.SDKApiLevel);
            jsonObj.Add("phone_app_version", notify.Device.AppVersion);
            jsonObj.Add("phone_modle", notify.Device.Model);
            jsonObj.Add("phone_device_id", notify.Device.DeviceID);
            jsonObj.Add("ptype", typeNum);
            // Uses the account and device current at call time, so notifications queue separately
            // per pair; Send splits this name back into account_id and pc_device_id.
            string tableName = string.Format("{0}|{1}", AirSocket.Shares.User.AccountId, AirSocket.Shares.DeviceID);
            DataTable dt = null;
            // Under the table lock, so Send never enumerates the tables while one is added.
            lock (lockerDataTable)
            {
                // The table is created on first use; RowID auto-increments from 1 and is the key
                // AddOrDeleteRow deletes by.
                if (mDataSet.Tables[tableName] == null)
                {
                    dt = new DataTable();
                    dt.TableName = tableName;
                    DataColumn mId = new DataColumn("RowID");
                    mId.DataType = System.Type.GetType("System.Int32");
                    mId.AutoIncrement = true;
                    mId.AutoIncrementSeed = 1;
                    mId.AutoIncrementStep = 1;
                    dt.Columns.Add(mId);
                    dt.Columns.Add("Json", System.Type.GetType("System.String"));
                    mDataSet.Tables.Add(dt);
                }
                string notifyJson = JsonParser.SaveString(jsonObj);
                dt = mDataSet.Tables[tableName];
                DataRow dr = dt.NewRow();
                dr["Json"] = notifyJson;
                // AddOrDeleteRow takes lockerDataTable again; a C# lock is reentrant for the same
                // thread, so this does not block.
                AddOrDeleteRow(dt, new DataRow[] { dr }, true);
            }
        }
        /// <summary>
        /// 获取需要发送的行
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public DataRow[] GetSendRows(DataTable dt)
        {
            int max_count = 50;
            List<DataRow> list = new List<DataRow>();
            lock (lockerDataTable)
            {
                int count = dt.Rows.Count;
                for (int i = 0; i < max_count && i < count; i++)
                {
                    list.Add(dt.Rows[i]);
                }
            }
            return list.ToArray();
        }

        public void DeleteRow(DataRow[] rows)
        {
            if ((rows != null) && (rows.Length > 0))
            {
            }
        }

        /// <summary>
        /// IsAdd true appends the given new rows; false removes, for each given row, the first
        /// table row with the same RowID as a string, scanning from the end, so rows match by key
        /// and not by object reference. An exception is logged and ends the loop, so rows handled
        /// before it stay added or removed.
        /// </summary>
        private void AddOrDeleteRow(DataTable dt, DataRow[] rows, bool IsAdd)
        {
            lock (lockerDataTable)
            {
                try
                {
                    if (IsAdd)
                    {
                        foreach (var row2 in rows) { dt.Rows.Add(row2); }
                    }
                    else
                    {
                        for (int j = 0; j < rows.Length; j++)
                        {
                            for (int i = dt.Rows.Count - 1; i >= 0; i--)
                            {
                                if (dt.Rows[i]["RowID"].ToString() == rows[j]["RowID"].ToString())
                                {
                                    dt.Rows.RemoveAt(i);
                                    break;
                                }
                            }
                        }
                    }
                    rows = null;
                }
                catch (Exception ex) { Log.Warning(ex, "AirNotifyController.AddOrDeleteRow"); }
            }
        }

        public void Save()
        {
            try
            {
                // Writes the whole DataSet, every table included, to mDBFile; errors are ignored,
                // so callers get no sign of a failed save.
                Common.Serialize(mDBFile, mDataSet);
            }
            catch { }
        }
    }
}
