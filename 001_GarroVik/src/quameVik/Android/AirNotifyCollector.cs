/*
 * Queues notification statistics in a DataSet that holds one table per "userID|deviceID" pair, and
 * uploads them in batches of at most 50 rows per table. AddNotify appends rows. Send copies the
 * table list, builds one request per table, posts it encrypted, and removes the sent rows only
 * when the server reports success. All DataSet access goes through lockerDataTable. The instance
 * is a lazily created singleton that first tries to load the DataSet from a file.
 */
using System;
using System.Data;
using Foundation;
using System.Collections.Generic;
using quameVik.CoreFoundation;
using System.IO;
using GarroVik;

namespace quameVik.Android
{
	/// <summary>
	/// 通知启动时间
	/// </summary>
	public class AirNotifyCollector
	{
		/// <summary>
		/// Falls back to an empty DataSet when the file is missing, when deserialization returns
		/// null, or when it throws.
		/// </summary>
		private AirNotifyCollector()
		{
			try
			{
				if (File.Exists(mDBFile))
				{
					mDataSet = quameVik.CoreFoundation.Common.Deserialize<DataSet>(mDBFile);
				}
				if (mDataSet == null)
				{
					mDataSet = new DataSet();
				}
			}
			catch
			{
				mDataSet = new DataSet();
			}
		}

		private static AirNotifyCollector instance = null;
		static readonly object locker = new object();

		static readonly object lockerDataTable = new object();

		String mDBFile = Folder.AppFolder + "AirNoty.log.dll";

		DataSet mDataSet;

		/// <summary>
		/// The second null check inside the lock stops two threads from both creating an instance.
		/// </summary>
		public static AirNotifyCollector GetInstance()
		{
			if (instance == null)
			{
				lock (locker)
				{
					if (instance == null)
					{
						instance = new AirNotifyCollector();
					}
				}
			}
			return instance;
		}

		/// <summary>
		/// The argument is ignored, and this always returns true whatever the upload outcome.
		/// </summary>
		public Boolean Send(object obj)
		{
			Send();
			return true;
		}

		public void Send()
		{
			DataTable[] tables;
			lock (lockerDataTable)
			{
				// The table list is copied under the lock, so AddNotify can add new tables while
				// this loop runs.
				tables = new DataTable[mDataSet.Tables.Count];
				mDataSet.Tables.CopyTo(tables, 0);
			}
			foreach (DataTable dt in tables)
			{
				String[] arrFuid_tid = dt.TableName.Split('|');
				// Tables whose names do not split into exactly two parts on '|' are skipped.
				if (arrFuid_tid.Length != 2)
				{
					continue;
				}
				String userID = arrFuid_tid[0];
				String deviceID = arrFuid_tid[1];
				JsonObject reqJson = new JsonObject();
				reqJson.Add("account_id", userID);
				reqJson.Add("pc_device_id", deviceID);
				reqJson.Add("local_ip", quameVik.CoreFoundation.Common.GetIPAddress());
				reqJson.Add("pc_os", "windows");
				reqJson.Add("pc_os_version", quameVik.CoreFoundation.Common.getOSVersion());
				reqJson.Add("network", 0);
				reqJson.Add("wifi_ssid", String.Empty);
				reqJson.Add("device_type", 3);
				reqJson.Add("unique_id", quameVik.CoreFoundation.Common.GetMacAddress());
				JsonArray dataArr = new JsonArray();
				DataRow[] SendData;
				// Rows with unparsable Json are left out of the request but stay in SendData, so
				// they are deleted along with the rest on success.
				lock (lockerDataTable)
				{
					SendData = GetSendRows(dt);
					foreach (DataRow row in SendData)
					{
						if (row == null)
						{
							continue;
						}
						String json = row["Json"].ToString();
						var jsonObj = JsonParser.ParseString(json);
						if (jsonObj == null)
						{
							continue;
						}
						dataArr.Add(jsonObj);
					}
				}
				// A table with nothing to send produces no request.
				if (dataArr.Count == 0)
				{
					continue;
				}
				reqJson.Add("data", dataArr);
				String reqstr = quameVik.CoreFoundation.JsonParser.SaveString(reqJson);
				
				Boolean statResult = this.SendAppMsgStat(reqstr);
				if (statResult == true)
				{
					// Deletion matches on RowID, so rows added after GetSendRows ran stay queued
					// for a later Send.
					AddOrDeleteRow(dt, SendData, false);
				}
			}
		}

		#region Stat
		/// <summary>
		/// 上传app信息统计接口
		/// </summary>
		/// <param name="strReq"></param>
		public Boolean SendAppMsgStat(String strReq)
		{
			// Returns false if anything throws; otherwise it returns what IsStatSuccess decides
			// about the decrypted reply.
			Boolean bSuccessed = true;
			try
			{
				//data参数加密
				String enBuf = AirHelper.GetEncryptString(strReq);
				String result = WebHelper.PostData(AirSetting.UrlAppMsgStat, 20, enBuf);
				result = AirHelper.GetDecryptString(result);
				bSuccessed = AirDataCollector.IsStatSuccess(result);
			}
			catch (System.Exception err)
			{
				quameVik.CoreFoundation.Common.LogException(err.ToString(), "Airsocket.SendErrorStat");
				bSuccessed = false;

			}
			return bSuccessed;
		}
		#endregion

		public void AddNotify(AirNotify notify, int enType)
		{
			JsonObject dictStatItem = new JsonObject();
			int ptype = enType;
			dictStatItem.Add("app", notify.ApkID);
			dictStatItem.Add("msg_time", DateTimeHelper.ToUnixSeconds(notify.Date));
			dictStatItem.Add("phone_sys_version", notify.Device.SDKApiLevel);
			dictStatItem.Add("phone_app_version", notify.Device.AppVersion);
			dictStatItem.Add("phone_modle", notify.Device.Model);
			dictStatItem.Add("phone_device_id", notify.Device.DeviceID);
			dictStatItem.Add("ptype", ptype);
			// The table key comes from the current socket user and device. For example, user 12
			// and device "ab" give "12|ab".
			String strTableName = String.Format("{0}|{1}", AirSocket.Instance.User.ID, AirSocket.Instance.DeviceID);
			DataTable dataTable = null;
			lock (lockerDataTable)
			{
				if (mDataSet.Tables[strTableName] == null)
				{
					DataTable dt = new DataTable();
					dt.TableName = strTableName;
					// The auto-increment RowID starts at 1 and steps by 1, giving each row in a
					// table a unique ID that deletion depends on.
					DataColumn dc = new DataColumn("RowID");
					dc.DataType = typeof(System.Int32);
					dc.AutoIncrement = true;
					dc.AutoIncrementSeed = 1;
					dc.AutoIncrementStep = 1;
					dt.Columns.Add(dc);
					dt.Columns.Add("Json", typeof(System.String));
					mDataSet.Tables.Add(dt);
				}
				String strJson = quameVik.CoreFoundation.JsonParser.SaveString(dictStatItem);
				dataTable = mDataSet.Tables[strTableName];
				DataRow row = dataTable.NewRow();
				row["Json"] = strJson;
				AddOrDeleteRow(dataTable, new DataRow[] { row }, true);
			}
		}
		#region 辅助

		/// <summary>
		/// Takes the first 50 rows in table order. With 120 queued rows, rows 0–49 go in one pass,
		/// and the rest need further Send calls.
		/// </summary>
		public DataRow[] GetSendRows(DataTable dt)
		{
			int SendMax = 50;//每次发送50个
			int Count = dt.Rows.Count;
			List<DataRow> SendData = new List<DataRow>();

			for (int i = 0; i < SendMax && i < Count; i++)
			{
				SendData.Add(dt.Rows[i]);
			}

			return SendData.ToArray();
		}

		/// <summary>
		/// 注意：如果删除行，只要哪行ID中的rowID相等就可以删除。
		/// </summary>
		/// <param name="dt"></param>
		/// <param name="rows"></param>
		/// <param name="IsAdd"></param>
		private void AddOrDeleteRow(DataTable dt, DataRow[] rows, Boolean IsAdd)
		{
			lock (lockerDataTable)
			{
				try
				{
					if (IsAdd)
					{
						foreach (DataRow row in rows)
						{
							dt.Rows.Add(row);
						}
					}
					else
					{
						for (int i = 0; i < rows.Length; i++)
						{
							for (int j = dt.Rows.Count - 1; j >= 0; j--)
							{
								if (dt.Rows[j]["RowID"].ToString() == rows[i]["RowID"].ToString())
								{
									dt.Rows.RemoveAt(j);
									break;
								}
							}
						}
					}
					rows = null;
				}
				catch (Exception ex) { quameVik.CoreFoundation.Common.LogException("AddOrDeleteRow：" + ex.ToString()); }
			}
		}
		#endregion
	}
}
