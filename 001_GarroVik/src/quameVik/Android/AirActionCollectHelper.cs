/*
 * Builds one action record per call, wraps it in a single-item "list" under the action name
 * "PostPCOperateData", and stores the compact JSON string as a row in AirLogDB. Every public
 * CollectBehavior overload follows the same path: GetOperateActionInfo fills an
 * AirOperateActionInfo, GetJsonObject turns it into a JObject, and AddToDB wraps it and hands it
 * to SaveActionData. The static CollectClose flag is checked only at that last step.
 * GetActionCount works the other way: it reads stored strings back and adds up how many records
 * their "list" arrays hold.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using GarroVik;


namespace quameVik.Android
{
	public class AirActionCollectHelper
	{
		/// <summary>
		/// This flag is static and shared by every caller. When it is true, records are still built
		/// but SaveActionData drops them instead of writing them.
		/// </summary>
		public static bool CollectClose = false;
		/// <summary>
		/// This is the shortest form: the source model is fixed to AirModelKey.MessageCenter and
		/// the action type to Click.
		/// </summary>
		public static void CollectBehavior(AirSocket socket, AirDevice device, AirModelKey model, String value = "")
		{
			// Because the last argument is a String, this call goes to the (sourceModel, model,
			// value) overload, not the one that takes FunctionSucceed.
			CollectBehavior (socket, device, AirModelKey.MessageCenter, model, value);
		}
		/// <summary>
		/// Use this overload to record an outcome: funcResult becomes "succeed" as "1" for Succeed,
		/// "2" for Failure and "0" otherwise.
		/// </summary>
		public static void CollectBehavior(AirSocket socket, AirDevice device, AirModelKey sourceModel, AirModelKey model, FunctionSucceed funcResult, String value = "")
		{
			JArray arry = new JArray();

			JObject result = AirActionCollectHelper.GetOperateActionInfo(socket, device, sourceModel, model, ActionDataType.Click, funcResult, String.Empty, value);
			arry.Add(result);

			AddToDB(arry);
		}
		public static void CollectBehavior(AirSocket socket, AirDevice device, AirModelKey sourceModel, AirModelKey model, String value = "")
		{
			JArray arry = new JArray();

			JObject result = AirActionCollectHelper.GetOperateActionInfo(socket, device, sourceModel, model, ActionDataType.Click, FunctionSucceed.None, String.Empty, value);
			arry.Add(result);

			AddToDB(arry);
		}
		/// <summary>
		/// This overload accepts any action type, but it always passes FunctionSucceed.None, so
		/// "succeed" is stored as "0".
		/// </summary>
		public static void CollectBehavior(AirSocket socket, AirDevice device, ActionDataType dataType, AirModelKey sourceModel, AirModelKey model, String value = "")
		{
			JArray arry = new JArray();

			JObject result = AirActionCollectHelper.GetOperateActionInfo(socket, device, sourceModel, model, dataType, FunctionSucceed.None, String.Empty, value);
			arry.Add(result);

			AddToDB(arry);
		}
		/// <summary>
		/// Each call writes exactly one row. Every caller here passes a one-element array, so a
		/// stored row looks like {"action":"PostPCOperateData","list":[{...}]}.
		/// </summary>
		private static void AddToDB(JArray arrData)
		{
			JObject json = new JObject();
			json.Add("action", "PostPCOperateData");
			json.Add("list", arrData);

			// Formatting.None keeps each stored row on one line with no indentation.
			String strJson = json.ToString(Formatting.None);
			SaveActionData(strJson);
		}
		#region 

		/// <summary>
		/// businessId has no setter, so it always carries its field default "0". Reading
		/// data.version here triggers the lazy version lookup on that instance.
		/// </summary>
		private static JObject GetJsonObject(AirOperateActionInfo data)
		{
			JObject json = new JObject();
			json.Add("fromtype", data.fromtype);
			json.Add("deviceid", data.deviceid);
			json.Add("sourceModel", data.sourceModel);
			json.Add("model", data.model);
			json.Add("dataType", data.dataType);
			json.Add("operateTime", data.operateTime);
			json.Add("serialnumber", data.SerialNumber);
			json.Add("modelIndex", data.modelIndex);
			json.Add("businessId", data.businessId);
			json.Add("userId", data.userId);
			json.Add("searchKey", data.searchKey);
			json.Add("version", data.version);


			json.Add("succeed", data.succeed);
			json.Add("errormessage", data.errormessage);
			json.Add("pcDeviceId", data.pcDeviceId);
			json.Add("value", data.value);

			return json;
		}



		/// <summary>
		/// If any step throws, the exception is logged and the partly filled record is still
		/// returned. Fields set before the failure keep their values, and the rest keep the class
		/// defaults.
		/// </summary>
		private static JObject GetOperateActionInfo(AirSocket socket, AirDevice device, AirModelKey sourceModel, AirModelKey model, ActionDataType dataType, FunctionSucceed Succeed = FunctionSucceed.None, String errMsg = "", String value ="")
		{
			AirOperateActionInfo data = new AirOperateActionInfo();

			try
			{
				// This stays "0" when device is null, so "serialnumber" becomes "0". The enum
				// fields below are stored as their integer values in text, so a member whose value
				// is 5 becomes "5".
				String deviceId = "0";

				//操作来源
				data.fromtype = "0";

				//设备Id
				data.deviceid = "0";

				//来源模块  
				data.sourceModel = (Convert.ToInt32(sourceModel)).ToString();

				// 模块(具体控制的是属于哪个模块)
				data.model = (Convert.ToInt32(model)).ToString();

				// 动作(具体某个模块具体控制的是动作)
				data.dataType = (Convert.ToInt32(dataType)).ToString();


				// This is local time at second precision, with no time zone or offset.
				data.operateTime = System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

				//设备序列号
				if (device != null)
				{
					deviceId = device.DeviceID;
				}
				data.SerialNumber = deviceId;

				data.modelIndex = "0";
				data.searchKey = "0";


				// pcDeviceId and userId are filled only when Invalid reports the socket as usable.
				// Otherwise they keep the default "0".
				if (!LocalizationExtensions.Invalid(socket))
				{
					data.pcDeviceId = socket.DeviceID;

					//当前登录账户
					data.userId = socket.User.ID;
				}


				// Succeed maps to "1", Failure to "2", and None or any other value stays "0".
				string succeed = "0";
				switch (Succeed)
				{
					case FunctionSucceed.Succeed:
						succeed = "1";
						break;
					case FunctionSucceed.Failure:
						succeed = "2";
						break;
				}
				data.succeed = succeed;

				// An empty error text is replaced with "-1". Every CollectBehavior overload passes
				// String.Empty, so records made through them always carry "-1".
				if (errMsg.IsEmpty())
				{
					errMsg = "-1";
				}
				data.errormessage = errMsg;
				// The same "-1" replacement applies to an empty value.
				if (value.IsEmpty())
				{
					value = "-1";
				}
				//文件传输发送者
				if (sourceModel == AirModelKey.FileTransfer && device != null)
				{					
					// For FileTransfer sources with a device, the device's TransferFrom enum
					// number replaces whatever value the caller passed. For example, an enum
					// member whose value is 2 stores "2".
					value = ((Int32)(device.TransferFrom)).ToString();
				}
				data.value = value;
			}
			catch (System.Exception err)
			{
				// The exception is swallowed here so that the caller still gets a record.
				tbCommon.LogException(err.ToString(), "GetOperateActionInfo");

			}

			return AirActionCollectHelper.GetJsonObject(data);
		}
		#endregion

		/// <summary>
		/// Other code can call this directly to store a ready-made string. It still respects
		/// CollectClose.
		/// </summary>
		public static void SaveActionData(String strData)
		{
			if (CollectClose)
			{
				return;
			}
			AirLogDB.GetInstance().AddRow(strData);
		}
		/// <summary>
		/// Returns the total number of entries across all "list" arrays. For example, two rows each
		/// written by CollectBehavior count as 2. A null list returns 0, and rows that fail to
		/// parse or have no "list" key add nothing.
		/// </summary>
		public static Int32 GetActionCount(List<String> lstJson)
		{
			Int32 count = 0;
			if (lstJson == null)
			{
				return count;
			}
			foreach (String json in lstJson)
			{
				try
				{
					quameVik.CoreFoundation.JsonObject jsonObj = quameVik.CoreFoundation.JsonParser.ParseString(json);
					if (jsonObj == null)
					{
						continue;
					}
					if (!jsonObj.ContainsKey("list"))
					{
						continue;
					}
					quameVik.CoreFoundation.JsonArray arr = jsonObj["list"] as quameVik.CoreFoundation.JsonArray;
					count += arr.Count;
				}
				catch (System.Exception err)
				{
					// An exception on one row is logged and the loop moves on to the next row.
					tbCommon.LogException(err.ToString(), "GetActionCount");
				}

			}
			return count;
		}

	}

	/// <summary>
	/// A plain bag of string properties that GetJsonObject copies into JSON. Most fields default to
	/// "0", _value defaults to empty, and _version stays unset until it is first read.
	/// </summary>
	public class AirOperateActionInfo
	{
		public AirOperateActionInfo()
		{
		}
		private String _value = String.Empty;
		/// <summary>
		/// 操作来源
		/// </summary>
		private string _fromtype = "0";

		/// <summary>
		/// 设备Id
		/// </summary>
		private string _deviceid = "0";

		/// <summary>
		/// 来源模块
		/// </summary>
		private string _sourceModel = "0";
		/// <summary>
		/// 模块(具体控制的是属于哪个模块)
		/// </summary>
		private string _model = "0";
		/// <summary>
		/// 动作(具体某个模块具体控制的是动作)
		/// </summary>
		private string _dataType = "0";

		/// <summary>
		/// 操作发生时间
		/// </summary>
		private string _operateTime = "0";


		/// <summary>
		/// 手机号  (暂无)
		/// </summary>
		private string _phoneNumber = "0";


		/// <summary>
		/// 设备序列号 （中文应为IMSI）
		/// </summary>
		private string _serialnumber = "0";


		/// <summary>
		/// 通讯录记录索引  (暂无)
		/// </summary>
		private string _modelIndex = "0";

		/// <summary>
		/// 搜索选项 (待定)
		/// </summary>
		private string _searchKey = "0";

		/// <summary>
		/// 业务Id (未定)
		/// </summary>
		private string _businessId = "0";

		/// <summary>
		/// 当前登录账户
		/// </summary>
		private string _userId = "0";

		private string _version;

		/// <summary>
		/// 0.未知(失败失败是不知道是成功还是失败使用0) 1.成功 2.失败
		/// </summary>
		private string _succeed = "0";

		/// <summary>
		/// 错误信息(如果成功填写-1)
		/// </summary>
		private string _errormessage = "0";

		/// <summary>
		/// PC设备Id
		/// </summary>
		private String _pcDeviceId = "0";

		public String value
		{
			get { return _value; }
			set { _value = value; }
		}
		public string fromtype
		{
			get { return _fromtype; }
			set { _fromtype = value; }
		}
		/// <summary>
		/// 设备Id
		/// </summary>
		public string deviceid
		{
			get { return _deviceid; }
			set { _deviceid = value; }
		}

		/// <summary>
		/// 来源模块
		/// </summary>
		public string sourceModel
		{
			get { return _sourceModel; }
			set { _sourceModel = value; }
		}
		/// <summary>
		/// 模块(具体控制的是属于哪个模块)
		/// </summary>
		public string model
		{
			get { return _model; }
			set { _model = value; }
		}
		/// <summary>
		/// 动作(具体某个模块具体控制的是动作)
		/// </summary>
		public string dataType
		{
			get { return _dataType; }
			set { _dataType = value; }
		}

		/// <summary>
		/// 操作发生时间
		/// </summary>
		public string operateTime
		{
			get { return _operateTime; }
			set { _operateTime = value; }
		}


		/// <summary>
		/// 设备序列号 （中文应为IMSI）
		/// </summary>
		public string SerialNumber
		{
			get { return _serialnumber; }
			set { _serialnumber = value; }
		}


		/// <summary>
		/// 通讯录记录索引  (暂无)
		/// </summary>
		public string modelIndex
		{
			get { return _modelIndex; }
			set { _modelIndex = value; }
		}

		/// <summary>
		/// 搜索选项
		/// </summary>
		public string searchKey
		{
			get { return _searchKey; }
			set { _searchKey = value; }
		}

		/// <summary>
		/// 业务Id (未定)
		/// </summary>
		public string businessId
		{
			get { return _businessId; }
		}

		/// <summary>
		/// 当前登录账户
		/// </summary>
		public string userId
		{ 
			get { return _userId; }
			set { _userId = value; }
		}

		/// <summary>
		/// On the first read, the version is fetched from GetSoftVersion and cached, and later
		/// reads on the same instance return the cached string.
		/// </summary>
		public string version
		{
			get
			{
				if (!_version.IsEmpty()) return _version;
				_version = quameVik.CoreFoundation.Common.GetSoftVersion();
				return _version;
			}
		}

		/// <summary>
		/// 0.未知(失败失败是不知道是成功还是失败使用0) 1.成功 2.失败
		/// </summary>
		public string succeed
		{
			get { return _succeed; }
			set { _succeed = value; }
		}

		/// <summary>
		/// 错误信息(如果成功填写-1)
		/// </summary>
		public string errormessage
		{
			get { return _errormessage; }
			set { _errormessage = value; }
		}

		/// <summary>
		/// PC设备Id
		/// </summary>
		public String pcDeviceId
		{
			get { return _pcDeviceId; }
			set { _pcDeviceId = value; }
		}
	}



}
