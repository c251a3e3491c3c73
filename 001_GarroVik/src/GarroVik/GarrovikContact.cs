// GarroVik.Contact.GarrovikContact
using SeldeVia;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;

using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace GarroVik;

/// <summary>
/// Keeps one contact cache per device ID. It loads a device's contacts, groups and custom labels
/// either from the phone over the socket or from a per-device JSON file, and answers lookups by
/// identifier or by phone number against that cache.
/// </summary>
public class GarrovikContact
{
	/// <summary>
	/// Stored numbers shorter than this are skipped by the fuzzy pass in GetContactByPhoneNumber,
	/// so a four-digit key such as "1234" is never compared there.
	/// </summary>
	private const int MIN_PHONENUMBER_TO_MATCH = 5;

	/// <summary>
	/// RemoveNationCode strips a leading "86" only when the number is longer than this, so an
	/// 11-digit number that starts with 86 keeps all its digits.
	/// </summary>
	private const int MOBILE_PHONENUMBER_LENGTH = 11;

	/// <summary>
	/// Replaced on every Instance call with the latest device object for the same ID, so later path
	/// and status reads use the newest one.
	/// </summary>
	private AirDevice _device;
	private AirSocket mSocket;
	/// <summary>
	/// True for the whole run of LoadThread; while it is set, LoadFromDevice returns without
	/// starting another thread.
	/// </summary>
	private bool _blnIsBusy;

	/// <summary>
	/// Passed to ContactComparer when loadFromString sorts the freshly loaded list.
	/// </summary>
	private SortMode mSortMode = SortMode.LastName;

	private List<ContactGroup> mListGroup = new List<ContactGroup>();

	private List<Contact> mListContact = new List<Contact>();

	/// <summary>
	/// Filled by createItem with each label text whose type is Custom, once per distinct text, and
	/// cleared at the start of each accepted parse.
	/// </summary>
	private List<string> mListCustomLabels = new List<string>();

	/// <summary>
	/// Cleared with the other collections when a parse starts; nothing in this class adds entries
	/// to it.
	/// </summary>
	private Dictionary<LabelType, string> mDictSystemLabels = new Dictionary<LabelType, string>();

	/// <summary>
	/// Maps a raw contact ID to its Contact and ignores case. loadFromString replaces it with the
	/// dictionary built by LoadContactID, and GetContactByPhoneNumber resolves IDs through it.
	/// </summary>
	private Dictionary<string, Contact> mDictContact = new Dictionary<string, Contact>(StringComparer.InvariantCultureIgnoreCase);

	/// <summary>
	/// Maps a phone number, with dashes, parentheses and spaces removed, to its raw contact ID.
	/// loadDetail rebuilds it, and when two contacts share a number the later row wins.
	/// </summary>
	private StringDictionary mDictNumberToID = new StringDictionary();

	/// <summary>
	/// Holds the event type of the last LoadThread run and is set just before the callbacks fire.
	/// </summary>
	public AirMsgType LastResultCode { get; set; }

	public bool IsBusy
	{
		get
		{
			return _blnIsBusy;
		}
	}

	/// <summary>
	/// Raised at the end of every LoadThread run, after the per-call callback, with the same
	/// arguments.
	/// </summary>
	public event EventHandler<AirEventArgs> OnLoadComplete;

	/// <summary>
	/// Static registry of instances keyed by DeviceID; Instance fills it, and RemoveInstance or
	/// Dispose empties it.
	/// </summary>
	private static Dictionary<string, GarrovikContact> mInstaces = new Dictionary<string, GarrovikContact>();

	/// <summary>
	/// Builds a display list. Each non-group contact gets a name, a pinyin string and a one-letter
	/// group key. Then, for each key in ascending code order, the method emits an optional header
	/// item followed by that key's contacts, sorted by the configured order. On any exception the
	/// input list is returned as is.
	/// </summary>
	public static List<Contact> ConvertToPinYin(List<Contact> items, bool addGroupItem = true)
	{
		List<Contact> test = new();
		try
		{
			foreach (Contact item in items)
			{
				if (!item.IsGroup)
				{
					// The name is rebuilt from tbCommon.GetContactName and trimmed so that the
					// pinyin and the sorting below work on the display name.
					item.Name = tbCommon.GetContactName(item).Trim();
					// PinYin holds the full form and the first-letter form joined by a comma, with
					// spaces removed. The first character of this combined string decides the
					// group key below.
					item.PinYin = PinYinClass.MakePinYin(item.Name, PinYinOptions.KeepExceptAsciiChar) + "," + PinYinClass.MakePinYin(item.Name, PinYinOptions.FirstCharacterOnly);
					if (!item.PinYin.IsEmpty())
					{
						item.PinYin = item.PinYin.Replace(" ", "");
					}

					// An empty pinyin falls into the "#" group and skips the letter test.
					if (item.PinYin.IsEmpty())
					{
						item.GroupKey = "#";
						continue;
					}
					// Only ASCII letters become keys, and their case is kept. A PinYin starting
					// with 'z' gives the key "z"; one starting with '3' gives "#".
					int chr = item.PinYin.ToCharArray()[0];
					if (chr is >= 'A' and <= 'Z' or >= 'a' and <= 'z')
					{
						item.GroupKey = item.PinYin.Substring(0, 1);
					}
					else
					{
						item.GroupKey = "#";
					}
				}
			}

			// Distinct keys are taken over all items, including items already marked as groups,
			// whose keys come in from the caller.
			var query = from p in items
						group p by ((Contact)p).GroupKey into g
						select g.Key;

			List<Contact> groupList = new();
			foreach (var g in query)
			{
				// Header item for one key. GroupCode is the key's character code, so the sort
				// below puts "#" (code 0) first, then 'A'..'Z' (65–90), then 'a'..'z' (97–122).
				Contact item2 = new()
				{
					GroupCode = 0,
					GroupKey = g,
					IsGroup = true,
				};
				if (g == "#")
				{
					item2.GroupCode = 0;
				}
				else
				{
					item2.GroupCode = item2.GroupKey.ToCharArray()[0];
				}

				groupList.Add(item2);
			}

			// Ascending by GroupCode; equal codes compare as 0.
			groupList.Sort((Contact x, Contact y) => x.GroupCode <= y.GroupCode ? x.GroupCode < y.GroupCode ? -1 : 0 : 1);
			var keyArr = groupList.ToArray();

			// Config value: 0 sorts by first then last name, 1 by last then first name, 2 by
			// display name. Any other value leaves arr null for every key, so the returned list is
			// empty.
			nint order = AirConfig.Share.ContactSortOrder;
			for (int i = 0; i < keyArr.Length; i++)
			{
				Contact[] arr = null;
				if (order == 0)
				{
					// A contact with no name is kept only if it has an email or a phone number;
					// group items are excluded here.
					arr = (from a in items
						  where a.GroupKey == keyArr[i].GroupKey && !a.IsGroup && (!a.IsEmptyName || a.Emails.Count > 0 || a.HavePhoneNumber)
						  orderby a.FirstName, a.LastName
						  select a).ToArray();
				}
				else if (order == 1)
				{
					arr = (from a in items
						  where a.GroupKey == keyArr[i].GroupKey && !a.IsGroup && (!a.IsEmptyName || a.Emails.Count > 0 || a.HavePhoneNumber)
						  orderby a.LastName, a.FirstName
						  select a).ToArray();
				}
				else if (order == 2)
				{
					// Mode 2 tests NameItem.DisplayName instead of IsEmptyName when deciding
					// whether a contact has a name.
					arr = (from a in items
						  where a.GroupKey == keyArr[i].GroupKey && !a.IsGroup && (a.NameItem.DisplayName.IsNotEmpty() || a.Emails.Count > 0 || a.HavePhoneNumber)
						  orderby a.NameItem.DisplayName
						  select a).ToArray();
				}

				// Keys whose filtered list is empty get no header, so a header never appears
				// without contacts under it.
				if (arr is { Length: > 0 })
				{
					if (addGroupItem)
					{
						test.Add(keyArr[i]);
					}

					test.AddRange(arr);
					// Both flags are reset first so that flags from an earlier call do not
					// survive; a group with one contact gets both first and last set.
					for (int j = 0; j < arr.Length; j++)
					{
						arr[j].IsFirstGroupItem = false;
						arr[j].IsLastGroupItem = false;
						if (j == 0)
						{
							arr[j].IsFirstGroupItem = true;
						}

						if (j == arr.Length - 1)
						{
							arr[j].IsLastGroupItem = true;
						}
					}
				}

				arr = null;
			}
		}
		catch (Exception ex)
		{
			// The fallback returns the caller's list with whatever names, keys and flags were set
			// before the failure.
			test = items;
			Log.Warning(ex, "convertPinYin");
		}

		return test;
	}

	/// <summary>
	/// Returns the cached instance for the device ID and creates it on first use. The socket is
	/// stored only at creation, so later calls keep the first socket. A null device gives null.
	/// </summary>
	public static GarrovikContact Instance(AirDevice dev, AirSocket socket)
	{
		if (dev == null)
		{
			return null;
		}

		try
		{
			if (!mInstaces.ContainsKey(dev.DeviceID))
			{
				mInstaces[dev.DeviceID] = new(dev, socket);
			}

			// An existing instance also gets its device reference refreshed.
			mInstaces[dev.DeviceID]._device = dev;
		}
		catch (Exception ex)
		{
			Log.Warning(ex, "GarrovikContact.Instance");
		}

		return mInstaces[dev.DeviceID];
	}

	/// <summary>
	/// After removal, the next Instance call for this ID builds a fresh instance with empty lists.
	/// </summary>
	public static void RemoveInstance(string deviceId)
	{
		if (mInstaces.ContainsKey(deviceId))
		{
			mInstaces.Remove(deviceId);
		}
	}

	/// <summary>
	/// Private, so instances come only from Instance, one per device ID.
	/// </summary>
	private GarrovikContact(AirDevice dev, AirSocket socket)
	{
		_device = dev;
		this.mSocket = socket;
	}

	public AirDevice Device
	{
		get
		{
			return _device;
		}
	}

	public List<ContactGroup> Groups
	{
		get
		{
			return mListGroup;
		}
		set
		{
			this.mListGroup = value;
		}
	}

	/// <summary>
	/// Empties only the contact list; groups, labels and both lookup dictionaries stay as they are.
	/// </summary>
	public void Clear()
	{
		if (mListContact != null && mListContact.Count > 0)
		{
			mListContact.Clear();
		}
	}

	/// <summary>
	/// Clears the static registry, which drops the cached instances of every device, not only this
	/// one.
	/// </summary>
	public void Dispose()
	{
		if (mInstaces != null)
		{
			mInstaces.Clear();
		}
	}

	/// <summary>
	/// Never returns null; a null list is replaced by a new empty one when read.
	/// </summary>
	public List<Contact> Contacts
	{
		get
		{
			if (mListContact == null)
			{
				mListContact = new();
			}

			return mListContact;
		}
		set
		{
			mListContact = value;
		}
	}

	public SortMode SortMode
	{
		get
		{
			return mSortMode;
		}
		set
		{
			this.mSortMode = value;
		}
	}

	public Dictionary<LabelType, string> SystemLabels
	{
		get
		{
			return mDictSystemLabels;
		}
		set
		{
			this.mDictSystemLabels = value;
		}
	}

	public List<string> CustomLabels
	{
		get
		{
			return mListCustomLabels;
		}
		set
		{
			this.mListCustomLabels = value;
		}
	}

	/// <summary>
	/// Linear scan using case-sensitive ordinal string equality, unlike mDictContact, which ignores
	/// case. Returns null when no contact matches.
	/// </summary>
	public Contact GetContact(string identifier)
	{
		Contact contact = null;
		foreach (Contact model in mListContact)
		{
			if (model.Identifier == identifier)
			{
				contact = model;
				break;
			}
		}

		return contact;
	}

	public ContactGroup GetGroup(string key)
	{
		return null;
	}

	public ContactGroup GetGroupByName(string name)
	{
		return null;
	}

	/// <summary>
	/// Deletes cached images whose file name starts with the device ID plus "_", ignoring case. For
	/// the ID "d1" it removes "D1_42.jpg" but not "d10_42.jpg". Errors are only logged at debug
	/// level.
	/// </summary>
	private void deleteAllContactImageByDeviceId(string deviceId)
	{
		try
		{
			string[] files = Directory.GetFiles(Folder.ContactImageCacheFolder);
			if (files.Length != 0)
			{
				for (int i = 0; i < files.Length; i++)
				{
					if (Path.GetFileName(files[i]).StartsWith(deviceId + "_", StringComparison.OrdinalIgnoreCase))
					{
						files[i].DeleteFile();
					}
				}
			}
		}
		catch (Exception ex)
		{
			Log.Debug("deleteAllContactImageByDeviceId", ex);
		}
	}

	/// <summary>
	/// Starts LoadThread on a background thread named after the device and returns at once. The
	/// returned value is false whether or not the thread starts; the outcome arrives through
	/// callBack and OnLoadComplete.
	/// </summary>
	public bool LoadFromDevice(bool refresh, EventHandler<AirEventArgs> callBack)
	{
		bool blnResult = false;
		// While a load is running, a second request is dropped and no callback fires for it.
		if (_blnIsBusy)
		{
			return blnResult;
		}

		try
		{
			ThreadManager.Shares.Start("GarrovikContact.LoadFromDevice." + _device.DeviceID, delegate
			{
				LoadThread(refresh, callBack);
			}, null);
		}
		catch (Exception ex)
		{
			Log.Warning(ex, "GarrovikContact.Load");
		}

		return blnResult;
	}

	/// <summary>
	/// Parses this device's cached JSON file into the lists. Returns false if the file is missing
	/// or empty, or if parsing rejects it.
	/// </summary>
	public bool LoadLocal()
	{
		bool result = false;
		if (File.Exists(Path.Combine(Folder.ContactFolder, _device.DeviceID)))
		{
			using (Stream stream = new FileStream(Path.Combine(Folder.ContactFolder, _device.DeviceID), FileMode.OpenOrCreate))
			using (StreamReader reader = new(stream, Encoding.UTF8))
			{
				bool canWritelToFile = false;
				string temp = reader.ReadToEnd();
				if (temp.IsNotEmpty())
				{
					result = loadFromString(temp, ref canWritelToFile);
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Decides whether to fetch from the phone or use the cache, runs the load, and reports through
	/// callBack and OnLoadComplete. res carries the codes: 1 is success, -100 means the cache is
	/// current, and -800, -900 and -1000 map to their own event types. Any other code ends as
	/// success or fail according to the success flag.
	/// </summary>
	public void LoadThread(bool refresh, EventHandler<AirEventArgs> callBack)
	{
		int rtnVal = 0;
		int res = 0;
		string msg = "";
		bool success = false;
		bool blnIsNeedRefreshContact = false;
		_blnIsBusy = true;
		try
		{
			string strFilePath = Path.Combine(Folder.ContactFolder, _device.DeviceID);
			// A missing cache file, or refresh set to true, forces a phone fetch without first
			// asking the phone whether its contacts changed.
			bool isNotExist = !File.Exists(strFilePath) || refresh;
			if (!isNotExist)
			{
				// Asked only when a cache exists: 1 means the phone reports newer data and a fetch
				// is needed, while -100 means the cache is current.
				res = isNeedRefreshContact(_device);
				blnIsNeedRefreshContact = res == 1;
				isNotExist = blnIsNeedRefreshContact;
			}

			// When the state query returns -900, both the phone load and the cache load are
			// skipped, and the event reports LoadContactNoRemoteAccess.
			if (res != -900)
			{
				if (isNotExist)
				{
					res = loadFromDevice();
					success = res == 1;
				}

				// Falls back to the cache after a failed phone fetch; this is also the normal path
				// when the state check found the cache current. After a -1000 result the file has
				// just been rewritten with the empty payload, so this reads that payload back.
				if (!success && File.Exists(strFilePath))
				{
					success = LoadLocal();
				}

				// Cached photos are deleted whenever a phone fetch was attempted and the lists end
				// up loaded, whether from the phone or from the cache fallback.
				if (isNotExist & success)
				{
					deleteAllContactImageByDeviceId(_device.DeviceID);
				}

				// The state check has already stored the phone's newer time. If that refresh
				// neither succeeded nor came back empty, resetting the time to "0" undoes it, so
				// the next check's comparison can again ask for a fetch.
				if (res != 1 & res != -1000 & blnIsNeedRefreshContact)
				{
					AirConfig.Share.SetLatestContactTime(_device.DeviceID, "0");
				}
			}
		}
		catch (Exception ex)
		{
			Log.Warning(ex, "LoadContact");
			rtnVal = -1;
			msg = ex.ToString();
		}

		// Cleared before the callbacks run, so a handler may start another load.
		_blnIsBusy = false;
		AirEventArgs airEventArgs = new(rtnVal, msg);
		airEventArgs.Device = _device;
		if (res == -800)
		{
			airEventArgs.Type = AirMsgType.LoadContactNoPermission;
		}
		else if (res == -900)
		{
			airEventArgs.Type = AirMsgType.LoadContactNoRemoteAccess;
		}
		else if (res == -1000)
		{
			airEventArgs.Type = AirMsgType.LoadContactIsEmpty;
		}
		else
		{
			airEventArgs.Type = success ? AirMsgType.LoadContactSuccess : AirMsgType.LoadContactFail;
		}

		LastResultCode = airEventArgs.Type;
		callBack?.Invoke(this, airEventArgs);
		this.OnLoadComplete?.Invoke(this, airEventArgs);
	}

	/// <summary>
	/// Asks the phone for its contact state and compares the reported sync value with the one
	/// stored for the device. It returns 1 to refetch, -100 if the cache is current, the socket's
	/// code when the request fails, and 0 on exception. With 500 stored, a reported 700 gives 1 and
	/// stores 700; a reported 500 gives -100.
	/// </summary>
	private int isNeedRefreshContact(AirDevice dev)
	{
		int rtnVal = 0;
		try
		{
			long latestSync = 0L;
			ExecuteResult result = mSocket.GetDataFromPhone(dev, "/sdctl/contacts/contactstate/?from=1", true);
			if (result.Code == 1)
			{
				string jsonstr = JSonHelper.GetJsonContent(result.ToString(), dev);
				if (!jsonstr.IsEmpty())
				{
					if (JsonParser.ParseString(jsonstr) is { } jctlObj && jctlObj.ContainsKey("result") && jctlObj["result"] is JsonNumber jn)
					{
						latestSync = (long)jn.Value;
					}
				}

				long lastSync = AirConfig.Share.GetLatestContactTime(dev.DeviceID);
				// A missing or non-positive value from the phone leaves latestSync at or below 0,
				// which forces a refresh without storing anything.
				bool blnRefresh = latestSync <= 0 || latestSync > lastSync;
				if (latestSync > 0)
				{
					// Stored before the load runs; LoadThread resets it to "0" when the load that
					// follows fails.
					AirConfig.Share.SetLatestContactTime(dev.DeviceID, latestSync.ToString());
				}

				if (blnRefresh)
				{
					rtnVal = 1;
				}
				else
				{
					rtnVal = -100;
				}
			}
			else
			{
				rtnVal = result.Code;
				Log.Debug("isNeedRefreshContact.GetDataFromPhone ->{0}", result.Message);
			}
		}
		catch (Exception ex)
		{
			Log.Warning(ex, "IsNeedRefreshContact");
		}

		return rtnVal;
	}

	/// <summary>
	/// Builds the request payload. An inner query object (content URI, projections, optional
	/// selection and arguments, sort order) is serialized as a string under "data" and wrapped with
	/// a path and isEncode. That wrapper is URL-encoded, UTF-8 base64 encoded and placed under
	/// "content" of an outer object. An empty selection or argument string is left out.
	/// </summary>
	private string getQueryUri(string uri, bool distinct, string projections, string selection, string selectionArgs, string sortOrder, int isEncode)
	{
		JObject jobj = new();
		JObject jitem = new()
		{
			{ "uri", JToken.FromObject(uri.StartsWith("content://") ? uri : "content://" + uri) },
			{ "distinct", distinct },
			{ "projections", JToken.FromObject(projections) }
		};
		if (!selection.IsEmpty())
		{
			jitem.Add("selection", JToken.FromObject(selection));
		}

		if (!selectionArgs.IsEmpty())
		{
			jitem.Add("selectionArgs", JToken.FromObject(selectionArgs));
		}

		jitem.Add("sortOrder", JToken.FromObject(sortOrder));
		jobj.Add("path", "/query/");
		jobj.Add("data", jitem.ToString(Newtonsoft.Json.Formatting.None));
		jobj.Add("isEncode", isEncode);
		JObject obj = new()
		{
			{ "content", Convert.ToBase64String(Encoding.UTF8.GetBytes(WebHelper.Share.UrlEncode(jobj.ToString(Newtonsoft.Json.Formatting.None)))) }
		};
		return obj.ToString(Newtonsoft.Json.Formatting.None);
	}

	/// <summary>
	/// Builds the same inner payload as getQueryUri but returns it without URL encoding or the
	/// base64 "content" wrapper, and its prefix check ignores case.
	/// </summary>
	private string getQueryUri2(string uri, bool distinct, string projections, string selection, string selectionArgs, string sortOrder, int isEncode)
	{
		JObject jobj = new();
		JObject jitem = new()
		{
			{ "uri", JToken.FromObject(uri.StartsWith("content://", StringComparison.OrdinalIgnoreCase) ? uri : "content://" + uri) },
			{ "distinct", distinct },
			{ "projections", JToken.FromObject(projections) }
		};
		if (!selection.IsEmpty())
		{
			jitem.Add("selection", JToken.FromObject(selection));
		}

		if (!selectionArgs.IsEmpty())
		{
			jitem.Add("selectionArgs", JToken.FromObject(selectionArgs));
		}

		jitem.Add("sortOrder", JToken.FromObject(sortOrder));
		jobj.Add("path", "/query/");
		jobj.Add("data", jitem.ToString(Newtonsoft.Json.Formatting.None));
		jobj.Add("isEncode", isEncode);
		return jobj.ToString(Newtonsoft.Json.Formatting.None);
	}

	/// <summary>
	/// Queries the raw contacts table for the _id column only, in ascending order, and puts the
	/// parsed array in Value. A successful response without usable content is logged and gives
	/// ExecuteResult.Empty; a failed request returns the socket result with Value null.
	/// </summary>
	private ExecuteResult getRaw_contacts(AirDevice dev)
	{
		JArray arr = null;
		ExecuteResult result = ExecuteResult.Empty;
		string data = "";
		string strUrl2 = "";
		string strUrl = "";
		data = getQueryUri("content://com.android.contacts/raw_contacts", false, "[\"_id\"]", "", "", "_id asc", 1);
		strUrl2 = string.Format("params={0}", data);
		strUrl = string.Format("/sdctl/request/?params={0}", data);
		// The same payload is passed both as a params= body and as a full request URL.
		result = mSocket.GetDataFromPhone(dev, "/sdctl/request/", strUrl2, strUrl);
		if (result.Code == 1)
		{
			string jsonstr = JSonHelper.GetJsonContent(result.ToString(), dev);
			if (jsonstr.IsEmpty())
			{
				jsonstr = JSonHelper.GetJsonError(result.ToString(), dev);
				Log.Warning("getRaw_contacts.Error->{0}", jsonstr);
				return ExecuteResult.Empty;
			}

			arr = jsonstr.ToJArray();
		}

		result.Value = arr;
		return result;
	}

	/// <summary>
	/// Pages through the data table by raw contact ID ranges and joins the page arrays into one
	/// array. It then fetches the groups and returns a JSON object with raw_contacts, data and
	/// groups, the shape loadFromString expects. It returns an empty string if any page fails or
	/// comes back empty, if there are no raw contacts, or on exception.
	/// </summary>
	private string getContactFromJson(AirDevice dev, JArray raw_contacts)
	{
		string strrtn = "";
		try
		{
			string data = "";
			string result = "";
			string strUrl2 = "";
			string strUrl = "";
			string strUrl3 = "";
			int cCount = raw_contacts.Count;
			ExecuteResult r = ExecuteResult.Empty;
			int pageCount = AirConfig.Share.GetContactPageCount();
			// Ceiling division: 250 IDs with a page size of 100 give 2 + 1 = 3 pages. A page size
			// of 0 throws here and the catch below leaves the result empty.
			int total = cCount / pageCount + (cCount % pageCount <= 0 ? 0 : 1);
			int start = 0;
			int end = 0;
			for (int i = 0; i < total; i++)
			{
				// Array index bounds; for 250 IDs and pages of 100, the third page (i = 2) spans
				// indexes 200 to 249 after clamping.
				start = i * pageCount;
				end = ((i + 1) * pageCount) - 1;
				if (end >= cCount)
				{
					end = cCount - 1;
				}

				// The indexes are turned into _id values for an inclusive ID range query, which
				// relies on raw_contacts being in ascending _id order, as getRaw_contacts
				// requests.
				start = raw_contacts[start]["_id"].Value<int>();
				end = raw_contacts[end]["_id"].Value<int>();
				strUrl3 = getQueryUri("content://com.android.contacts/data", false, "[\"_id\",\"raw_contact_id\",\"mimetype\",\"data1\",\"data2\",\"data3\",\"data4\",\"data5\",\"data6\",\"data7\",\"data8\",\"data9\",\"data10\"]", "raw_contact_id>=? and raw_contact_id<=?", $"[{start},{end}]", "_id asc", 1);
				strUrl2 = string.Format("params={0}", strUrl3);
				strUrl = string.Format("/sdctl/request/?params={0}", strUrl3);
				r = mSocket.GetDataFromPhone(dev, "/sdctl/request/", strUrl2, strUrl);
				if (r.Code == 1)
				{
					string content = JSonHelper.GetJsonContent(r.ToString(), dev);
					if (content.IsEmpty())
					{
						return strrtn;
					}

					if (!data.IsEmpty())
					{
						data += ",";
					}

					// The outer brackets are stripped so that the page arrays join with commas;
					// they are restored once after the loop.
					data += content.TrimStart('[').TrimEnd(']');
				}
				else
				{
					Log.Information("getContactJson.GetDataFromPhone -> Code={0},Message={1}", r.ReturnCode, r.Message);
					return strrtn;
				}
			}

			if (!data.IsEmpty())
			{
				data = $"[{data}]";
				strUrl3 = getQueryUri("content://com.android.contacts/groups", false, "[\"_id\",\"title\",\"account_type\",\"account_name\"]", "", "", "_id asc", 1);
				strUrl2 = string.Format("params={0}", strUrl3);
				strUrl = string.Format("/sdctl/request/?params={0}", strUrl3);
				r = mSocket.GetDataFromPhone(dev, "/sdctl/request/", strUrl2, strUrl);
				// A failed groups request leaves result empty, and that empty string is what goes
				// to ToJToken under "groups".
				if (r.Code == 1)
				{
					result = JSonHelper.GetJsonContent(r.ToString(), dev);
				}

				JObject jobj = new()
				{
					{ "raw_contacts", raw_contacts },
					{ "data", data.ToJToken() },
					{ "groups", result.ToJToken() }
				};
				strrtn = jobj.ToString(Newtonsoft.Json.Formatting.None);
			}
		}
		catch (Exception ex)
		{
			Log.Warning(ex, "getContactJson");
		}

		return strrtn;
	}

	/// <summary>
	/// On LAN a single request returns the full payload. Otherwise the raw contact IDs are fetched
	/// first and the detail rows are paged through by getContactFromJson.
	/// </summary>
	private ExecuteResult getContactFromJson(AirDevice dev)
	{
		ExecuteResult result = ExecuteResult.Empty;
		result.Code = 1;
		if (mSocket != null)
		{
			if (dev.Status == AirDeviceStatus.Lan)
			{
				result = mSocket.GetDataFromPhone(dev, "/sdctl/contactsv2/all/", true);
			}
			else
			{
				result = getRaw_contacts(dev);
				if (result.Value != null)
				{
					// Value is replaced by the combined JSON string. An empty string here means a
					// page failed, while Code still carries the value from the raw contacts
					// request.
					result.Value = getContactFromJson(dev, result.Value.ToObject<JArray>());
				}
			}
		}

		return result;
	}

	/// <summary>
	/// Fetches the contacts JSON, parses it into the lists, and on success writes it to the
	/// device's cache file. It returns 1 on success, -1000 when parsing succeeded but gave no
	/// contacts, 0 when parsing failed, the request code when the fetch failed, and 0 on exception.
	/// </summary>
	private int loadFromDevice()
	{
		int rtnVal = 0;
		try
		{
			bool success = false;
			ExecuteResult jsonResult = getContactFromJson(_device);
			success = jsonResult.Code == 1;
			string jsonVal = jsonResult.ToString();
			if (success && jsonVal.IsNotEmpty())
			{
				bool canWritelToFile = false;
				// The content is extracted here, and the cache file stores the extracted form, so
				// LoadLocal parses that file without this step.
				jsonVal = JSonHelper.GetJsonContent(jsonVal, _device);
				success = loadFromString(jsonVal, ref canWritelToFile);
				if (success)
				{
					string strFilePath = Path.Combine(Folder.ContactFolder, _device.DeviceID);
					// FileMode.Create truncates any existing cache file before writing.
					Stream stream = new FileStream(strFilePath, FileMode.Create);
					StreamWriter writer = new(stream, Encoding.UTF8);
					writer.Write(jsonVal);
					writer.Close();
				}
				else
				{
					jsonResult.Code = 0;
				}

				// An empty contact list still leaves the cache file written above, but the method
				// reports -1000.
				if (success && mListContact.Count == 0)
				{
					jsonResult.Code = -1000;
				}
			}

			rtnVal = jsonResult.Code;
		}
		catch (Exception ex)
		{
			Log.Warning(ex, "LoadFromLAN");
		}

		return rtnVal;
	}

	/// <summary>
	/// Parses the combined payload. The collections are cleared only after validation passes, so a
	/// rejected payload leaves the previous data in place. The build order matters: contacts come
	/// from raw_contacts first, photos and groups are keyed onto them next, then the detail rows
	/// are applied, and finally the dictionary is flattened and sorted.
	/// </summary>
	private bool loadFromString(string jsonVal, ref bool canWritelToFile)
	{
		bool result = false;
		try
		{
			if (jsonVal.IsEmpty())
			{
				return result;
			}

			JsonObject oJson = JsonParser.ParseJson(jsonVal) as JsonObject;
			if (oJson == null)
			{
				return result;
			}

			// A payload with an "err" key counts as failure and leaves the previously loaded lists
			// untouched.
			if (oJson.ContainsKey("err"))
			{
				return result;
			}

			// All three keys must be present, or the payload is rejected before anything is
			// cleared.
			if (!oJson.ContainsKey("data") || !oJson.ContainsKey("groups") || !oJson.ContainsKey("raw_contacts"))
			{
				return result;
			}

			mListGroup.Clear();
			mListContact.Clear();
			mDictContact.Clear();
			mListCustomLabels.Clear();
			mDictSystemLabels.Clear();
			// The dictionary is replaced, not merged, so contacts appear only for IDs listed in
			// raw_contacts; detail rows for other IDs are skipped later.
			mDictContact = LoadContactID(oJson["raw_contacts"] as JsonArray);
			Dictionary<string, ContactGroup> groupInfo = null;
			// The "photo" array is optional. A detail row with the photo mimetype also sets
			// PictureItem, and since detail rows are applied after this, that row wins.
			if (oJson.ContainsKey("photo") && oJson["photo"] != null)
			{
				LoadPhotoID(oJson["photo"] as JsonArray, mDictContact);
			}

			if (oJson.ContainsKey("groups") && oJson["groups"] != null)
			{
				groupInfo = LoadGroupID(oJson["groups"] as JsonArray);
			}

			if (oJson["data"] != null)
			{
				loadDetail(oJson["data"] as JsonArray, mDictContact, groupInfo);
			}

			// Dictionary enumeration order is not guaranteed; the sort below sets the final order.
			foreach (Contact model in mDictContact.Values)
			{
				model.DeviceID = _device.DeviceID;
				mListContact.Add(model);
			}

			if (groupInfo != null)
			{
				foreach (ContactGroup g in groupInfo.Values)
				{
					mListGroup.Add(g);
				}
			}

			// A list with zero or one entries is left unsorted.
			if (mListContact.Count > 1)
			{
				mListContact.Sort(new ContactComparer(mSortMode));
			}

			result = true;
			canWritelToFile = true;
		}
		catch (Exception ex)
		{
			Log.Warning(ex, "loadFromString");
		}

		return result;
	}

	/// <summary>
	/// Applies each row of the data table to its contact by raw_contact_id, choosing the target
	/// field by the Android mimetype. Rows for unknown contacts, or with mimetypes not listed
	/// below, change nothing. The number-to-ID index is rebuilt here.
	/// </summary>
	private void loadDetail(JsonArray listDetail, Dictionary<string, Contact> dictContact, Dictionary<string, ContactGroup> dictGroup)
	{
		Dictionary<string, Contact> newDetail = new Dictionary<string, Contact>(StringComparer.InvariantCultureIgnoreCase);
		try
		{
			// Cleared even when listDetail is null, so a payload without data rows leaves no
			// number lookups.
			mDictNumberToID.Clear();
			if (listDetail == null)
			{
				return;
			}

			foreach (JsonObject item in listDetail)
			{
				// A row missing raw_contact_id, _id or mimetype throws and stops the remaining
				// rows; rows already applied stay on their contacts.
				string contactID = item["raw_contact_id"].ToString();
				if (!dictContact.ContainsKey(contactID))
				{
					continue;
				}

				string itemID = item["_id"].ToString();
				string mimeType = item["mimetype"].ToString();
				string data1 = string.Empty;
				string data2 = string.Empty;
				string data3 = string.Empty;
				if (item.ContainsKey("data1"))
				{
					data1 = item["data1"].ToString();
				}

				if (item.ContainsKey("data2"))
				{
					data2 = item["data2"].ToString();
				}

				if (item.ContainsKey("data3"))
				{
					data3 = item["data3"].ToString();
				}

				Contact dest = dictContact[contactID];
				dest.DeviceID = _device.DeviceID;
				switch (mimeType)
				{
					case "vnd.android.cursor.item/email":
					case "vnd.android.cursor.item/email_v2":
						dest.Emails.Add(createItem(contactID, itemID, data2, data3, data1, AndroidItemType.Email));
						break;
					case "vnd.android.cursor.item/contact_event":
						dest.Dates.Add(createItem(contactID, itemID, data2, data3, data1, AndroidItemType.Event));
						break;
					case "vnd.android.cursor.item/group_membership":
						// A group membership row carries the group _id in data1. Memberships in
						// groups that are not in the groups array are dropped, and since members
						// are keyed by contact ID, a repeated row replaces the earlier SubItem.
						if (dictGroup != null && dictGroup.ContainsKey(data1))
						{
							ContactGroup cg = dictGroup[data1];
							SubItem subItem = new(contactID)
							{
								Key = itemID
							};
							cg.Members[contactID] = subItem;
						}

						break;
					case "vnd.android.cursor.item/im":
						dest.IMs.Add(createIMItem(contactID, itemID, data2, data3, data1, AndroidItemType.IM, item));
						break;
					case "vnd.android.cursor.item/nickname":
						dest.NickNameEx.Add(createItem(contactID, itemID, data2, data3, data1, AndroidItemType.NickName));
						break;
					case "vnd.android.cursor.item/note":
						dest.NotesEx.Add(createItem(contactID, itemID, data2, data3, data1, AndroidItemType.Note));
						break;
					case "vnd.android.cursor.item/organization":
						// The organization replaces any earlier one, so only a contact's last
						// organization row survives; the name row below behaves the same way.
						dest.Organization = createOrgItem(contactID, itemID, data2, data3, data1, AndroidItemType.Organization, item);
						break;
					case "vnd.android.cursor.item/phone":
					case "vnd.android.cursor.item/phone_v2":
						// Normalised the same way as the input in GetContactByPhoneNumber, so
						// "(010) 123-45" becomes "01012345" and exact dictionary hits work.
						data1 = data1.Replace("-", "").Replace("(", "").Replace(")", "").Replace(" ", "");
						dest.PhoneNumbers.Add(createItem(contactID, itemID, data2, data3, data1, AndroidItemType.Phone));
						mDictNumberToID[data1] = contactID;
						break;
					case "vnd.android.cursor.item/relation":
						dest.Relateds.Add(createItem(contactID, itemID, data2, data3, data1, AndroidItemType.Relation));
						break;
					case "vnd.android.cursor.item/name":
						dest.NameItem = createNameItem(contactID, itemID, item);
						break;
					// SIP addresses are stored among the postal addresses with type
					// StructuredPostal; no JSON row is passed, so no structured fields are filled.
					case "vnd.android.cursor.item/sip_address":
						dest.Addresses.Add(createAddressItem(contactID, itemID, data2, data3, data1, AndroidItemType.StructuredPostal));
						break;
					case "vnd.android.cursor.item/postal-address":
					case "vnd.android.cursor.item/postal-address_v2":
						dest.Addresses.Add(createAddressItem(contactID, itemID, data2, data3, data1, AndroidItemType.StructuredPostal, item));
						break;
					case "vnd.android.cursor.item/website":
						dest.URLs.Add(createItem(contactID, itemID, data2, data3, data1, AndroidItemType.Website));
						break;
					// Only the photo row's key is recorded here; LoadPicture fetches the bytes
					// later.
					case "vnd.android.cursor.item/photo":
						{
							PictureItem pic = new()
							{
								Key = itemID
							};
							dest.PictureItem = pic;
							dest.HasPhoto = true;
							break;
						}
				}

				newDetail[dest.Identifier] = dest;
			}
		}
		catch (ThreadAbortException)
		{
		}
		catch (Exception ex2)
		{
			Log.Warning(ex2, "AndroidContact.LoadContactID");
		}
	}

	/// <summary>
	/// Fetches one contact's photo from the phone synchronously, stores the response in PhotoData,
	/// then calls callBack. It returns without calling back if the contact or PictureItem is
	/// missing, a photo is already present, the key is not an integer, the link fails, or no URL
	/// could be built.
	/// </summary>
	public void LoadPicture(LoadContactPictureArgs args, Action<LoadContactPictureArgs> callBack)
	{
		try
		{
			Contact contact = args.Contact;
			if (contact == null || contact.PictureItem == null || contact.PictureItem.Photo != null)
			{
				return;
			}

			contact.IsBusy = true;
			if (!int.TryParse(contact.PictureItem.Key, out var key))
			{
				return;
			}

			if (!mSocket.LinkDevice(_device, false, AirLinkDeviceType.Interface, "GarrovikContact.LoadPicture", false))
			{
				return;
			}

			string url = string.Empty;
			// On LAN the URL uses the device's IP with the SSL port when TLS 1.2 is allowed, and
			// the plain port otherwise. On WAN a relative path is appended to the LBS web URL. Any
			// other status leaves the URL empty before basic info is appended.
			if (_device.Status == AirDeviceStatus.Lan)
			{
				url = _device.AllowTls12() ? UrlContact.GetAirPhoto(_device.NetOption.IPAddress, _device.NetOption.SSLPort.ToString(), contact.PictureItem.Key, _device.Token7bb, true) : UrlContact.GetAirPhoto(_device.NetOption.IPAddress,
					_device.NetOption.Port.ToString(),
					contact.PictureItem.Key,
					_device.Token7bb,
					false);
			}
			else if (_device.Status == AirDeviceStatus.Wan)
			{
				string restLikeUrl = $"/sdctl/contactsv2/photo/one/{contact.PictureItem.Key}?7bb={_device.Token7bb}&token={_device.Token7bb}token_end&matchid={_device.DeviceID}mid_end&dfurl={WebHelper.Share.UrlEncode(_device.LBSData.WebUrl)}dfurl_end&dsurl={WebHelper.Share.UrlEncode(_device.LBSBitData.DsUrl)}dsurl_end&dsport={_device.LBSBitData.DsPort}dsport_end&bitdata=1&d={WebHelper.Share.UrlEncode("/sdcard/garrovik/upload/")}&after=0&rtype=0";
				url = _device.LBSBitData.WebUrl + restLikeUrl;
			}

			url = WebHelper.Share.AppendBasicInfoToUrl(url, true, true);
			if (url.IsEmpty())
			{
				Log.Information("GarrovikContact.LoadPicture.url is null");
				return;
			}

			contact.PictureItem.PhotoData = WebHelper.Share.SendSynchronousRequest(url, true);
			// A response whose string form contains "err", in any case, is treated as having no
			// photo and is cleared.
			if (contact.PictureItem.PhotoData != null && contact.PictureItem.PhotoData.ToString().IndexOf("err", StringComparison.OrdinalIgnoreCase) >= 0)
			{
				contact.HasPhoto = false;
				contact.PictureItem.PhotoData = null;
			}

			callBack?.Invoke(args);
		}
		catch (ThreadAbortException)
		{
		}
		catch (Exception ex)
		{
			Log.Warning(ex, "AndroidContact.LoadPicture");
		}
	}

	/// <summary>
	/// Attaches a PictureItem keyed by the photo row's _id to each known contact. Rows lacking
	/// either field, or naming an unknown contact, are skipped. A null array throws inside the try
	/// and is only logged.
	/// </summary>
	private void LoadPhotoID(JsonArray listPhoto, Dictionary<string, Contact> dictContact)
	{
		try
		{
			foreach (JsonObject item in listPhoto)
			{
				if (item.ContainsKey("_id") && item.ContainsKey("raw_contact_id"))
				{
					string contactID = item["raw_contact_id"].ToString();
					string key = item["_id"].ToString();
					if (dictContact.ContainsKey(contactID))
					{
						Contact dest = dictContact[contactID];
						PictureItem pic = new()
						{
							Key = key
						};
						dest.PictureItem = pic;
						dest.HasPhoto = true;
					}
				}
			}
		}
		catch (Exception ex)
		{
			Log.Warning(ex, "AndroidContact.LoadContactID");
		}
	}

	/// <summary>
	/// Builds group objects keyed by _id, ignoring case; the title and account fields are optional,
	/// and a repeated _id keeps the last row.
	/// </summary>
	private Dictionary<string, ContactGroup> LoadGroupID(JsonArray listContact)
	{
		Dictionary<string, ContactGroup> nkeys = new Dictionary<string, ContactGroup>(StringComparer.InvariantCultureIgnoreCase);
		try
		{
			if (listContact != null)
			{
				foreach (JsonObject item in listContact)
				{
					if (item.ContainsKey("_id"))
					{
						ContactGroup src = new()
						{
							Key = item["_id"].ToString()
						};
						if (item.ContainsKey("title"))
						{
							src.Name = item["title"].ToString();
						}

						if (item.ContainsKey("account_type"))
						{
							src.AcctType = item["account_type"].ToString();
						}

						if (item.ContainsKey("account_name"))
						{
							src.AcctName = item["account_name"].ToString();
						}

						nkeys[src.Key] = src;
					}
				}
			}
		}
		catch (Exception ex)
		{
			Log.Warning(ex, "AndroidContact.LoadContactID");
		}

		return nkeys;
	}

	/// <summary>
	/// Creates one empty Contact per raw contact _id, and a repeated ID replaces the earlier one. A
	/// row without _id throws, and the dictionary built up to that point is returned.
	/// </summary>
	private Dictionary<string, Contact> LoadContactID(JsonArray listContact)
	{
		Dictionary<string, Contact> nkeys = new Dictionary<string, Contact>(StringComparer.InvariantCultureIgnoreCase);
		try
		{
			if (listContact != null)
			{
				foreach (JsonObject item in listContact)
				{
					Contact src = new()
					{
						Identifier = item["_id"].ToString()
					};
					nkeys[src.Identifier] = src;
				}
			}
		}
		catch (Exception ex)
		{
			Log.Warning(ex, "AndroidContact.LoadContactID");
		}

		return nkeys;
	}

	private ContactItem createItem(string personID, string itemID, string labelType, string labelText, string strValue, AndroidItemType itemType)
	{
		return createItem(personID, itemID, labelType, labelText, strValue, itemType, null);
	}

	/// <summary>
	/// Fills the ID, key, label and value into the given item, or into a new ContactItem, and maps
	/// the numeric Android type in labelType to a general LabelType according to the item kind. A
	/// non-numeric type parses as 0. Custom labels are collected into mListCustomLabels once each.
	/// </summary>
	private ContactItem createItem(string personID, string itemID, string labelType, string labelText, string strValue, AndroidItemType itemType, ContactItem item)
	{
		item ??= new ContactItem();

		_ = int.TryParse(labelType, out int n);
		item.ID = personID;
		item.Key = itemID;
		item.Label = labelText;
		switch (itemType)
		{
			case AndroidItemType.Phone:
				item.LabelType = ((PhoneLabelType)n).PhoneToGeneral();
				break;
			case AndroidItemType.Email:
			// IM items use the email type mapping for their label; the IM protocol is set
			// separately in createIMItem.
			case AndroidItemType.IM:
				item.LabelType = ((EmailLabelType)n).EmailToGeneral();
				break;
			case AndroidItemType.Event:
				item.LabelType = ((EventLabelType)n).EventToGeneral();
				break;
			case AndroidItemType.Relation:
				item.LabelType = ((RelationLabelType)n).RelationToGeneral();
				break;
			case AndroidItemType.Website:
				item.LabelType = ((UrlLabelType)n).UrlToGeneral();
				break;
			case AndroidItemType.NickName:
			case AndroidItemType.Note:
			case AndroidItemType.Organization:
				// These kinds cast the raw number straight to LabelType without a mapping.
				item.LabelType = (LabelType)n;
				break;
		}

		item.Value = strValue;
		if (item.LabelType == LabelType.Custom && !item.Label.IsEmpty() && !mListCustomLabels.Contains(item.Label))
		{
			mListCustomLabels.Add(item.Label);
		}

		return item;
	}

	/// <summary>
	/// data5 holds the protocol number and data6 the custom protocol name; a missing or non-numeric
	/// data5 maps from 0.
	/// </summary>
	private IMItem createIMItem(string personID, string itemID, string labelType, string labelText, string strValue, AndroidItemType itemType, JsonObject jItem)
	{
		IMItem item = new();
		createItem(personID, itemID, labelType, labelText, strValue, itemType, item);
		string imType = string.Empty;
		string imCustom = string.Empty;
		if (jItem.ContainsKey("data5"))
		{
			imType = jItem["data5"].ToString();
		}

		if (jItem.ContainsKey("data6"))
		{
			imCustom = jItem["data6"].ToString();
		}

		_ = int.TryParse(imType, out int n);
		item.IMType = ((IMLabelType)n).IMToGeneral();
		item.IMCustom = imCustom;
		return item;
	}

	/// <summary>
	/// Reads the extra organization columns data4 to data10 where present, and absent columns keep
	/// their defaults. A failure is logged and the partly filled item is returned.
	/// </summary>
	private OrganizationItem createOrgItem(string personID, string itemID, string labelType, string labelText, string strValue, AndroidItemType itemType, JsonObject jItem)
	{
		OrganizationItem item = new();

		try
		{
			createItem(personID, itemID, labelType, labelText, strValue, itemType, item);
			if (jItem.ContainsKey("data4"))
			{
				item.Title = jItem["data4"].ToString();
			}

			if (jItem.ContainsKey("data5"))
			{
				item.Department = jItem["data5"].ToString();
			}

			if (jItem.ContainsKey("data6"))
			{
				item.JobDescription = jItem["data6"].ToString();
			}

			if (jItem.ContainsKey("data7"))
			{
				item.Symbol = jItem["data7"].ToString();
			}

			if (jItem.ContainsKey("data8"))
			{
				item.PhoneticName = jItem["data8"].ToString();
			}

			if (jItem.ContainsKey("data9"))
			{
				item.OfficeLocation = jItem["data9"].ToString();
			}

			if (jItem.ContainsKey("data10"))
			{
				item.PhoneticNameStyle = jItem["data10"].ToString();
			}
		}
		catch (Exception ex)
		{
			Log.Warning(ex, "CreateOrgItem");
		}

		return item;
	}

	/// <summary>
	/// Maps data1 to data9 of a name row onto the name parts; the item is returned even if the
	/// mapping fails part way.
	/// </summary>
	private NameItem createNameItem(string personID, string itemID, JsonObject jItem)
	{
		NameItem item = new();

		try
		{
			item.ID = personID;
			item.Key = itemID;
			if (jItem.ContainsKey("data1"))
			{
				item.DisplayName = jItem["data1"].ToString();
			}

			if (jItem.ContainsKey("data2"))
			{
				item.GivenName = jItem["data2"].ToString();
			}

			if (jItem.ContainsKey("data3"))
			{
				item.FamilyName = jItem["data3"].ToString();
			}

			if (jItem.ContainsKey("data4"))
			{
				item.Prefix = jItem["data4"].ToString();
			}

			if (jItem.ContainsKey("data5"))
			{
				item.MiddleName = jItem["data5"].ToString();
			}

			if (jItem.ContainsKey("data6"))
			{
				item.Suffix = jItem["data6"].ToString();
			}

			if (jItem.ContainsKey("data7"))
			{
				item.PhoneticGivenName = jItem["data7"].ToString();
			}

			if (jItem.ContainsKey("data8"))
			{
				item.PhoneticMiddleName = jItem["data8"].ToString();
			}

			if (jItem.ContainsKey("data9"))
			{
				item.PhoneticFamilyName = jItem["data9"].ToString();
			}
		}
		catch (Exception ex)
		{
			Log.Warning(ex, "CreateNameItem");
		}

		return item;
	}

	/// <summary>
	/// Without jItem, as for SIP rows, only the address string and label are set; the label type
	/// goes through the email mapping.
	/// </summary>
	private AddressItem createAddressItem(string personID, string itemID, string labelType, string labelText, string strValue, AndroidItemType itemType, JsonObject jItem =
		null)
	{
		AddressItem item = new();
		try
		{
			_ = int.TryParse(labelType, out int n);
			item.ID = personID;
			item.Key = itemID;
			item.Label = labelText;
			item.LabelType = ((EmailLabelType)n).EmailToGeneral();
			item.Address = strValue;
			if (jItem != null)
			{
				if (jItem.ContainsKey("data4"))
				{
					item.Street = jItem["data4"].ToString();
				}

				if (jItem.ContainsKey("data5"))
				{
					item.PostBox = jItem["data5"].ToString();
				}

				if (jItem.ContainsKey("data6"))
				{
					item.Neighborhood = jItem["data6"].ToString();
				}

				if (jItem.ContainsKey("data7"))
				{
					item.City = jItem["data7"].ToString();
				}

				if (jItem.ContainsKey("data8"))
				{
					item.Region = jItem["data8"].ToString();
				}

				if (jItem.ContainsKey("data9"))
				{
					item.PostalCode = jItem["data9"].ToString();
				}

				if (jItem.ContainsKey("data10"))
				{
					item.Country = jItem["data10"].ToString();
				}
			}
		}
		catch (Exception ex)
		{
			Log.Warning(ex, "CreateAddressItem");
		}

		return item;
	}

	public bool Changes(List<Contact> listContact, List<ContactGroup> listGroup, SyncConflictEventHandler exitCallBack)
	{
		return false;
	}

	public bool Changes(Contact contact)
	{
		return false;
	}

	public bool Changes(ContactGroup group)
	{
		return false;
	}

	public bool Changes(List<Contact> listContact)
	{
		return false;
	}

	public bool Changes(List<ContactGroup> listGroup)
	{
		return false;
	}

	public bool Changes(Contact contact, ContactGroup group)
	{
		return false;
	}

	public bool Changes(Contact contact, List<ContactGroup> listGroup)
	{
		return false;
	}

	public bool Changes(List<Contact> listContact, ContactGroup group)
	{
		return false;
	}

	public bool Changes(List<Contact> listContact, List<ContactGroup> listGroup)
	{
		return false;
	}

	/// <summary>
	/// "8613800000000" (13 digits) loses its leading "86" and becomes "13800000000". Every "+86"
	/// anywhere in the string is then removed. A number of 11 digits or fewer that starts with 86
	/// keeps those digits.
	/// </summary>
	public static string RemoveNationCode(string strPhoneNumber)
	{
		if (strPhoneNumber.Length > MOBILE_PHONENUMBER_LENGTH && strPhoneNumber.StartsWith("86"))
		{
			strPhoneNumber = strPhoneNumber.Remove(0, 2);
		}

		return strPhoneNumber.Replace("+86", "");
	}

	public static string RemoveWhiteSpace(string strName)
	{
		return strName.Replace(" ", "");
	}

	/// <summary>
	/// Lookup order: the exact normalised number, then the number with the country code removed,
	/// then the first stored number of at least five digits that matches via Compare, then a scan
	/// of every contact's numbers by case-insensitive equality. Returns null when nothing matches
	/// or the input is empty.
	/// </summary>
	public Contact GetContactByPhoneNumber(string strPhoneNumber)
	{
		if (strPhoneNumber.IsEmpty())
		{
			return null;
		}

		Contact retVal = null;
		try
		{
			strPhoneNumber = strPhoneNumber.Replace("-", "").Replace("(", "").Replace(")", "").Replace(" ", "");
			string id = string.Empty;
			if (mDictNumberToID.ContainsKey(strPhoneNumber))
			{
				id = mDictNumberToID[strPhoneNumber];
			}
			else
			{
				string strTemp = RemoveNationCode(strPhoneNumber);
				if (mDictNumberToID.ContainsKey(strTemp))
				{
					id = mDictNumberToID[strTemp];
				}
			}

			if (id.IsEmpty())
			{
				// The enumeration order of the StringDictionary keys decides which number wins
				// when several qualify.
				foreach (string item in mDictNumberToID.Keys)
				{
					if (item.Length >= MIN_PHONENUMBER_TO_MATCH && strPhoneNumber.Compare(item))
					{
						id = mDictNumberToID[item];
						break;
					}
				}
			}

			if (mDictContact.ContainsKey(id))
			{
				retVal = mDictContact[id];
			}

			// This last scan runs only when the index yielded no ID; it compares the normalised
			// input with stored values, which loadDetail normalised too.
			if (id.IsEmpty())
			{
				foreach (Contact model in mListContact)
				{
					foreach (ContactItem phone in model.PhoneNumbers)
					{
						if (phone.Value.Equals(strPhoneNumber, StringComparison.OrdinalIgnoreCase))
						{
							retVal = model;
							return retVal;
						}
					}
				}
			}
		}
		catch (Exception ex)
		{
			Log.Warning(ex, "GarrovikContact.GetContactByPhoneNumber");
		}

		return retVal;
	}
}
