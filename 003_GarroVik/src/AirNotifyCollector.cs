using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using SeldeVia;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

namespace GarroVik
{
	public class AirNotifyCollector
	{
		private static readonly object instanceLock;

		private static readonly object updateLock;

		private static AirNotifyCollector instance;

		private string dataFilePath;

		private DataSet statData;

		/// <summary>
		/// Double-checked locking, so the lock is taken only while the instance is still unset.
		/// </summary>
		public static AirNotifyCollector GetInstance()
		{
			if (instance == null)
			{
				lock (instanceLock)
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
		/// A missing or unreadable data file leaves an empty DataSet, so collection can start from
		/// nothing.
		/// </summary>
		private AirNotifyCollector()
		{
			dataFilePath = Folder.AppFolder + "newstat.data";
			try
			{
				if (File.Exists(dataFilePath))
				{
					statData = Common.Deserialize<DataSet>(dataFilePath);
				}
				if (statData == null)
				{
					statData = new DataSet();
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// The argument is ignored and the result is always true, so this overload can serve where
		/// a bool-returning callback is needed.
		/// </summary>
		public bool Send(object obj)
		{
			Send();
			return true;
		}

		public void Send()
		{
			// A copy of the table list is taken under updateLock, as AddNotify may add a table
			// meanwhile.
			DataTable[] tables;
			lock (updateLock)
			{
				tables = new DataTable[statData.Tables.Count];
				statData.Tables.CopyTo(tables, 0);
			}
			foreach (DataTable table in tables)
			{
				// Table names have the form "account|device", as built in AddNotify; any table
				// whose name does not split into exactly two parts is skipped.
				if (table.TableName.Split('|') is var parts)
				{
					if (parts.Length == 2)
					{
						string accountId = parts[0];
						string deviceId = parts[1];
						JsonObject jsonObject = new JsonObject();
						jsonObject.Add("s", accountId);
						jsonObject.Add("u", deviceId);
						jsonObject.Add("ip", Common.GetIPAddress());
						jsonObject.Add("p", "");
						jsonObject.Add("osv", Common.GetMacOSVersion());
						jsonObject.Add("ot", 0);
						jsonObject.Add("n", string.Empty);
						jsonObject.Add("t", 3);
						jsonObject.Add("d", AirSocket.Shares.UniqueID);
						JsonObject jsonObject2 = jsonObject;
						JsonArray jsonArray = new JsonArray();
						// Sends at most 50 rows per table per call, so a larger backlog goes out
						// over several calls.
						DataRow[] sendRows = GetSendRows(table);
						foreach (DataRow row in sendRows)
						{
							if (row != null)
							{
								JsonObject jsonObject3 = JsonParser.ParseString(row["jsonstr"].ToString());
								if (jsonObject3 != null)
								{
									jsonArray.Add(jsonObject3);
								}
							}
						}
						if (jsonArray.Count != 0)
						{
							jsonObject2.Add("l", jsonArray);
							string request = jsonObject2.ToSaveString();
							// Rows leave the table only after the service accepts the batch, so a
							// failed upload keeps them for a later retry.
							if (SendAppMsgStat(request))
							{
								// Removes by the "c" id rather than by position, since rows may be
								// added while the request is in flight.
								UpdateRows(table, sendRows, add: false);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Encrypts the request, posts it with a timeout of 20, and decrypts the reply before
		/// checking it; any exception is logged and counts as failure.
		/// </summary>
		public bool SendAppMsgStat(string strReq)
		{
			bool result = false;
			try
			{
				string encrypted = AirHelper.GetEncryptString(strReq);
				ExecuteResult response = WebHelper.Share.PostDataForTextHtml(AirSetting.UrlAppMsgStat, encrypted, 20);
				if (response.Code == ResultCode.Success)
				{
					result = JSonHelper.IsStatSuccess(AirHelper.GetDecryptString(response.ToString()));
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "Exception in send app msg.");
				result = false;
			}
			return result;
		}

		public void AddNotify(AirNotify notify, int enType)
		{
			JsonObject notifyJson = new JsonObject();
			int type = enType;
			notifyJson.Add("aid", notify.ApkID);
			notifyJson.Add("t", DateTimeHelper.ToUnixSeconds(notify.Date));
			notifyJson.Add("slv", notify.Device.SDKApiLevel);
			notifyJson.Add("av", notify.Device.AppVersion);
			notifyJson.Add("m", notify.Device.Model);
			notifyJson.Add("did", notify.Device.DeviceID);
			notifyJson.Add("ptype", type);
			// Builds the same "account|device" key that Send splits back into the "s" and "u"
			// fields.
			string str = $"{AirSocket.Shares.User.AccountId}|{AirSocket.Shares.DeviceID}";
			DataTable table = null;
			string notifyJsonText;
			DataRow dataRow;
			DataRow[] source;
			// Under updateLock, so Send never enumerates the tables while one is added.
			lock (updateLock)
			{
				if (statData.Tables[str] == null)
				{
					DataTable dataTable = new DataTable();
					dataTable.TableName = str;
					DataColumn idColumn = new DataColumn("c");
					// The auto-increment "c" column gives each row in a table a unique id starting at
					// 1, and the removal step matches rows by this id.
					idColumn.DataType = Type.GetType("System.Int32");
					idColumn.AutoIncrement = true;
					idColumn.AutoIncrementSeed = 1L;
					idColumn.AutoIncrementStep = 1L;
					dataTable.Columns.Add(idColumn);
					dataTable.Columns.Add("jsonstr", Type.GetType("System.String"));
					statData.Tables.Add(dataTable);
				}
				notifyJsonText = JsonParser.SaveString(notifyJson);
				table = statData.Tables[str];
				dataRow = table.NewRow();
				dataRow["jsonstr"] = notifyJsonText;
				source = new DataRow[1] { dataRow };
				UpdateRows(table, source, add: true);
			}
		}

		public DataRow[] GetSendRows(DataTable dt)
		{
			int maxRows = 50;
			List<DataRow> list = new List<DataRow>();
			lock (updateLock)
			{
				int count = dt.Rows.Count;
				for (int i = 0; i < maxRows && i < count; i++)
				{
					list.Add(dt.Rows[i]);
				}
			}
			return list.ToArray();
		}

		public void DeleteRow(DataRow[] rows)
		{
		}

		/// <summary>
		/// Serialised on updateLock, so adds from AddNotify and removals after a send never modify
		/// a table at the same time.
		/// </summary>
		private void UpdateRows(DataTable table, DataRow[] rows, bool add)
		{
			lock (updateLock)
			{
				try
				{
					if (add)
					{
						foreach (DataRow dataRow in rows)
						{
							table.Rows.Add(dataRow);
						}
					}
					else
					{
						for (int i = 0; i < rows.Length; i++)
						{
							// Scans from the end so RemoveAt does not shift indexes still to be
							// visited; the break removes at most one row per sent id.
							for (int rowIndex = table.Rows.Count - 1; rowIndex >= 0; rowIndex--)
							{
								if (table.Rows[rowIndex]["c"].ToString() == rows[i]["c"].ToString())
								{
									table.Rows.RemoveAt(rowIndex);
									break;
								}
							}
						}
					}
					rows = null;
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "Update failed.");
				}
			}
		}

		/// <summary>
		/// Persists all pending rows to the data file; a failed write is ignored and the rows stay
		/// in memory.
		/// </summary>
		public void Save()
		{
			try
			{
				Common.Serialize(dataFilePath, statData);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Locks are created here so that they exist before the first GetInstance or UpdateRows
		/// call.
		/// </summary>
		static AirNotifyCollector()
		{
			instanceLock = new object();
			updateLock = new object();
			instance = null;
		}
	}
	public class TDConnector
	{
		private static TDConnector instance;

		private static object instanceLock;

		public bool CollectClose;

		public static TDConnector Shares
		{
			get
			{
				if (instance == null)
				{
					lock (instanceLock)
					{
						instance = new TDConnector();
					}
				}
				return instance;
			}
		}

		public void Collect(AirDevice device, AirModelKey model, string value = "")
		{
			Collect(device, AirModelKey.MCCenter, model, value);
		}

		public void Collect(AirDevice device, AirModelKey sourceModel, AirModelKey model, FunctionSucceed funcResult, string value = "")
		{
			JArray actions = new JArray();
			JObject item = CreateAction(device, sourceModel, model, ActionDataType.Click, funcResult, "", value);
			actions.Add(item);
			SaveActions(actions);
		}

		public void Collect(AirDevice device, AirModelKey sourceModel, AirModelKey model, string value = "", FunctionSucceed funcResult = FunctionSucceed.None)
		{
			JArray actions = new JArray();
			JObject item = CreateAction(device, sourceModel, model, ActionDataType.Click, funcResult, "", value);
			actions.Add(item);
			SaveActions(actions);
		}

		public void Collect(AirDevice device, ActionDataType dataType, AirModelKey sourceModel, AirModelKey model, string value = "")
		{
			JArray actions = new JArray();
			JObject item = CreateAction(device, sourceModel, model, dataType, FunctionSucceed.None, "", value);
			actions.Add(item);
			SaveActions(actions);
		}

		private void SaveActions(JArray actions)
		{
			JObject jObject = new JObject();
			// Each saved record wraps its actions under "content", which is the array
			// GetActionCount counts.
			jObject.Add("action", "actions");
			jObject.Add("content", actions);
			string text = jObject.ToString(Formatting.None);
			SaveActionData(text);
			Log.Verbose("Action json :{0}", text);
		}

		private JObject ToJObject(AirOperateActionInfo info)
		{
			JObject jObject = new JObject();
			jObject.Add("fromtype", info.fromtype);
			jObject.Add("deviceid", info.deviceid);
			jObject.Add("sourceModel", info.sourceModel);
			jObject.Add("model", info.model);
			jObject.Add("dataType", info.dataType);
			jObject.Add("operateTime", info.operateTime);
			jObject.Add("serialNumber", info.SerialNumber);
			jObject.Add("modelIndex", info.modelIndex);
			jObject.Add("businessId", info.businessId);
			jObject.Add("userId", info.userId);
			jObject.Add("searchKey", info.searchKey);
			jObject.Add("version", info.version);
			jObject.Add("succeed", info.succeed);
			jObject.Add("errormessage", info.errormessage);
			jObject.Add("pcDeviceId", info.pcDeviceId);
			jObject.Add("value", info.value);
			return jObject;
		}

		private JObject CreateAction(AirDevice device, AirModelKey sourceModel, AirModelKey model, ActionDataType dataType, FunctionSucceed funcResult = FunctionSucceed.None, string errorMsg = "", string value = "")
		{
			AirOperateActionInfo airOperateActionInfo = new AirOperateActionInfo();
			try
			{
				string text = "0";
				AirSocket shares = AirSocket.Shares;
				string modelCode = Convert.ToInt32(model).ToString();
				// A model code of more than two digits that starts with "51" has that prefix
				// replaced by a minus sign; for example 5103 becomes "-03".
				if (modelCode.IsNotEmpty() && modelCode.Length > 2 && modelCode.Substring(0, 2) == "51")
				{
					modelCode = "-" + modelCode.Substring(2);
				}
				airOperateActionInfo.fromtype = "0";
				airOperateActionInfo.deviceid = "0";
				airOperateActionInfo.sourceModel = Convert.ToInt32(sourceModel).ToString();
				airOperateActionInfo.model = modelCode;
				airOperateActionInfo.dataType = Convert.ToInt32(dataType).ToString();
				airOperateActionInfo.operateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				if (device != null)
				{
					text = device.DeviceID;
				}
				airOperateActionInfo.SerialNumber = text;
				airOperateActionInfo.modelIndex = "0";
				airOperateActionInfo.searchKey = "0";
				// Account and PC device ids are filled only when the socket is valid; otherwise
				// they keep the default "0".
				if (!shares.Invalid())
				{
					airOperateActionInfo.pcDeviceId = shares.DeviceID;
					airOperateActionInfo.userId = shares.User.AccountId;
				}
				string succeedCode = ((int)funcResult).ToString();
				airOperateActionInfo.succeed = succeedCode;
				// An empty error message or value is stored as "-" so the field is never blank in
				// the record.
				if (errorMsg.IsEmpty())
				{
					errorMsg = "-";
				}
				airOperateActionInfo.errormessage = errorMsg;
				if (value.IsEmpty())
				{
					value = "-";
				}
				// For file transfers the value is prefixed with the transfer direction; for
				// example TransferFrom 2 with an empty value gives "2||-".
				if (sourceModel == AirModelKey.FileTransfer && device != null)
				{
					value = ((int)device.TransferFrom).ToString() + "||" + value;
				}
				airOperateActionInfo.value = value;
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "ToAirOperateActionInfo Exception:");
			}
			return ToJObject(airOperateActionInfo);
		}

		public void SaveActionData(string strData)
		{
			// When CollectClose is set, actions are built and logged but not stored.
			if (!CollectClose)
			{
				AirLogDB.Shares.AddRow(strData);
			}
		}

		/// <summary>
		/// Returns the total number of actions across all stored records; a null list gives 0.
		/// </summary>
		public int GetActionCount(List<string> lstJson)
		{
			int result = 0;
			if (lstJson == null)
			{
				return result;
			}
			foreach (string item in lstJson)
			{
				// An entry that does not parse is logged and skipped, so one bad record does not
				// stop the count.
				try
				{
					JsonObject jsonObject = JsonParser.ParseString(item);
					if (jsonObject != null && jsonObject.ContainsKey("content"))
					{
						result += (jsonObject["content"] as JsonArray).Count;
					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "GetActionCount failed.");
				}
			}
			return result;
		}

		static TDConnector()
		{
			instance = null;
			instanceLock = new object();
		}
	}
	public class AirOperateActionInfo
	{
		private string _value;

		private string _fromtype;

		private string _deviceid;

		private string _sourceModel;

		private string _model;

		private string _dataType;

		private string _operateTime;

		private string _phoneNumber;

		private string _serialNumber;

		private string _modelIndex;

		private string _searchKey;

		private string _businessId;

		private string _userId;

		private string _version;

		private string _succeed;

		private string _errormessage;

		private string _pcDeviceId;

		public string value
		{
			get
			{
				return _value;
			}
			set
			{
				_value = value;
			}
		}

		public string fromtype
		{
			get
			{
				return _fromtype;
			}
			set
			{
				_fromtype = value;
			}
		}

		public string deviceid
		{
			get
			{
				return _deviceid;
			}
			set
			{
				_deviceid = value;
			}
		}

		public string sourceModel
		{
			get
			{
				return _sourceModel;
			}
			set
			{
				_sourceModel = value;
			}
		}

		public string model
		{
			get
			{
				return _model;
			}
			set
			{
				_model = value;
			}
		}

		public string dataType
		{
			get
			{
				return _dataType;
			}
			set
			{
				_dataType = value;
			}
		}

		public string operateTime
		{
			get
			{
				return _operateTime;
			}
			set
			{
				_operateTime = value;
			}
		}

		public string PhoneNumber
		{
			get
			{
				return _phoneNumber;
			}
			set
			{
				_phoneNumber = value;
			}
		}

		public string SerialNumber
		{
			get
			{
				return _serialNumber;
			}
			set
			{
				_serialNumber = value;
			}
		}

		public string modelIndex
		{
			get
			{
				return _modelIndex;
			}
			set
			{
				_modelIndex = value;
			}
		}

		public string searchKey
		{
			get
			{
				return _searchKey;
			}
			set
			{
				_searchKey = value;
			}
		}

		public string businessId
		{
			get
			{
				return _businessId;
			}
			set
			{
				_businessId = value;
			}
		}

		public string userId
		{
			get
			{
				return _userId;
			}
			set
			{
				_userId = value;
			}
		}

		public string version
		{
			get
			{
				// The software version is looked up on first read and cached in the field after
				// that.
				if (!_version.IsEmpty())
				{
					return _version;
				}
				_version = Common.GetSoftVersion();
				return _version;
			}
		}

		public string succeed
		{
			get
			{
				return _succeed;
			}
			set
			{
				_succeed = value;
			}
		}

		public string errormessage
		{
			get
			{
				return _errormessage;
			}
			set
			{
				_errormessage = value;
			}
		}

		public string pcDeviceId
		{
			get
			{
				return _pcDeviceId;
			}
			set
			{
				_pcDeviceId = value;
			}
		}

		/// <summary>
		/// Every field except value defaults to "0", so unset fields still produce a value in the
		/// JSON record.
		/// </summary>
		public AirOperateActionInfo()
		{
			_value = "";
			_fromtype = "0";
			_deviceid = "0";
			_sourceModel = "0";
			_model = "0";
			_dataType = "0";
			_operateTime = "0";
			_phoneNumber = "0";
			_serialNumber = "0";
			_modelIndex = "0";
			_searchKey = "0";
			_businessId = "0";
			_userId = "0";
			_succeed = "0";
			_errormessage = "0";
			_pcDeviceId = "0";
		}
	}
}
