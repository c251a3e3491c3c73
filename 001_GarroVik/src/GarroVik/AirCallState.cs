/*
 * Builds a call-state record from a JSON object sent for a phone call. Convert reads the top-level
 * call fields, then passes the same object to ConvertContact. ConvertContact accepts the "content"
 * value either as an object or as a JSON string it parses first, and turns its "list" array into
 * PhoneContact objects. Contacts and ContactIds are filled together: the dictionary detects
 * repeated contacts by contact id or phone number, while the list keeps only the first occurrence
 * of each. Any exception during conversion is logged, and whatever was built up to that point is
 * returned.
 */
namespace GarroVik 
{
    using GarroVik.JsonFramework;
    using AppKit;
    using Serilog;
    using System;
    using System.Collections.Generic;

    public class AirCallState : IAirMsg
    {
        /// <summary>
        /// These ids start as the string "-1" rather than empty or null. Convert replaces PID with
        /// a newly created one; PIDSrc, From and PType keep "-1" unless a caller sets them.
        /// </summary>
        private string mPID = "-1";
        private string mPIDSrc = "-1";
        private string mIdentifier = "";
        private string mFrom = "-1";
        private string mPType = "-1";

        private AirDevice mDevice;

        public string Name = string.Empty;

        public string PhoneNumber = string.Empty;

        public long CallTime { get; set; }

        public string Identifier
        {
            get { return this.mIdentifier; }
            set { this.mIdentifier = value; }
        }

        public string PID
        {
            get { return this.mPID; }
            set { this.mPID = value; }
        }

        public string PIDSrc
        {
            get { return this.mPIDSrc; }
            set { this.mPIDSrc = value; }
        }

        public string From
        {
            get { return this.mFrom; }
            set { this.mFrom = value; }
        }

        public AirDevice Device
        {
            get { return mDevice; }
            set { mDevice = value; }
        }

        public string PType
        {
            get { return this.mPType; }
            set { this.mPType = value; }
        }
        
        /// <summary>
        /// Set by casting the numeric "type" value straight to the enum, so a number with no
        /// matching member is still stored as it is.
        /// </summary>
        public AirCallStateType CallStateType;

        /// <summary>
        /// MissedCallCount and Duration stay 0 when the "missedCount" or "duration" keys are
        /// absent.
        /// </summary>
        public int MissedCallCount;

        public int Duration;

        /// <summary>
        /// Both success flags start true and Convert does not touch them, so a converted call state
        /// reports success until something else changes them.
        /// </summary>
        public bool IsMuteSuccess = true;

        public bool IsDeclineSuccess = true;

        List<PhoneContact> mContacts;

        /// <summary>
        /// The getter creates an empty list on first access, and again after the setter has been
        /// given null, so readers never get null from it.
        /// </summary>
        public List<PhoneContact> Contacts
        {
            get
            {
                if (mContacts == null)
                {
                    mContacts = new List<PhoneContact>();
                }
                return mContacts;
            }
            set { mContacts = value; }
        }

        Dictionary<string, PhoneContact> mDicIdContact;

        /// <summary>
        /// Keyed by a contact's Identifier, or by its PhoneNumber when the Identifier compares to
        /// "-1". ConvertContact uses it to spot repeated contacts, and it holds the same
        /// PhoneContact instances that go into Contacts.
        /// </summary>
        public Dictionary<string, PhoneContact> ContactIds
        {
            get
            {
                if (mDicIdContact == null)
                {
                    mDicIdContact = new Dictionary<string, PhoneContact>();
                }
                return mDicIdContact;
            }
            set { mDicIdContact = value; }
        }

        /// <summary>
        /// Returns null only for a null dict. Otherwise it returns a new state with a fresh PID,
        /// filled from each key that is present, while absent keys leave the defaults. Example:
        /// {"number":"12345","type":1} gives that number, CallStateType 1, MissedCallCount 0 and
        /// Duration 0. Because "name" is missing, Name becomes "12345".
        /// </summary>
        public static AirCallState Convert(JsonObject dict)
        {
            AirCallState callState = null;
            try
            {
                if (dict == null)
                    return callState;

                // The PID is generated before any field is read so it can serve as the fallback
                // Identifier further down.
                callState = new AirCallState() { PID = AirCommon.CreatePid() };

                if (dict.ContainsKey("number"))
                {
                    callState.PhoneNumber = dict.GetString("number");
                    // A number whose ToInt32 result is negative is replaced by the literal
                    // "unknown", which may later also become the Name.
                    if (callState.PhoneNumber.ToInt32() < 0)
                    {
                        callState.PhoneNumber = "unknown";
                    }
                }

                if (dict.ContainsKey("name"))
                {
                    callState.Name = dict.GetString("name");
                }

                if (dict.ContainsKey("type"))
                {
                    // If "type" holds something other than a number, the as-cast yields null and
                    // reading Value throws. The catch below then returns the state without any of
                    // the fields read after this point.
                    callState.CallStateType = (AirCallStateType)((int)(dict["type"] as JsonNumber).Value);
                }

                if (dict.ContainsKey("missedCount"))
                {
                    callState.MissedCallCount = dict.GetInt("missedCount");
                }

                if (dict.ContainsKey("duration"))
                {
                    callState.Duration = dict.GetInt("duration");
                }

                if (dict.ContainsKey("callTime"))
                {
                    callState.CallTime = dict.GetLong("callTime");
                }

                // Identifier prefers the attached device's ID and otherwise uses the PID generated
                // above.
                if (callState.Device != null)
                {
                    callState.Identifier = callState.Device.DeviceID;
                }
                else
                {
                    callState.Identifier = callState.PID;
                }

                // Contact parsing reads the same dict; an exception inside it reaches the handler
                // below, so the call fields already set are kept.
                ConvertContact(callState, dict);

                // Name falls back to the phone number only at the very end. A missing or empty
                // "name" therefore shows the number, or "unknown" when the number was negative.
                if (callState.Name.IsEmpty())
                {
                    callState.Name = callState.PhoneNumber;
                }
            }
            catch (Exception ex)
            {
                // Failures are only logged as warnings; the caller receives callState as it stood
                // when the exception happened, not null.
                Log.Warning(ex, "AirNotify.Convert");
            }
            return callState;
        }

        /// <summary>
        /// Fills value.Contacts and value.ContactIds from dict["content"]["list"]. A missing key,
        /// or a value of the wrong JSON type at any level, just skips that part. With no "content"
        /// key, both collections stay untouched.
        /// </summary>
        private static void ConvertContact(AirCallState value, JsonObject dict)
        {
            IJsonType svalue = null;
            if (dict.TryGetValue("content", out svalue))
            {
                //change json string to json object 
                if (svalue != null && svalue.JsonTypeCode == JsonTypeCode.String)
                {
                    // "content" may arrive as a string holding JSON text. It is parsed in place so
                    // the object check below works for either form.
                    svalue = JsonParser.ParseString((svalue as JsonString).Value);
                }
                if (svalue != null && svalue.JsonTypeCode == JsonTypeCode.Object)
                {
                    var data = svalue as JsonObject;
                    IJsonType list = null;
                    // "list" must be an array; any other value, or null, adds no contacts.
                    if (data.TryGetValue("list", out list) && list != null && list.JsonTypeCode == JsonTypeCode.Array)
                    {
                        var jlist = list as JsonArray;
                        for (var i = 0; i < jlist.Count; i++)
                        {
                            var item = jlist[i];
                            // Entries in "list" that are not objects are skipped and produce no
                            // contact.
                            if (item.JsonTypeCode == JsonTypeCode.Object)
                            {
                                var jitem = item as JsonObject;
                                PhoneContact contactItem = new PhoneContact();
                                IJsonType iid = null;
                                // Only a numeric "id" is used, and its Value's ToString becomes
                                // Identifier. A string id is ignored, leaving the contact with
                                // PhoneContact's default Identifier.
                                if (jitem.TryGetValue("id", out iid) && iid != null && iid.JsonTypeCode == JsonTypeCode.Number)
                                {
                                    var jid = iid as JsonNumber;
                                    contactItem.Identifier = jid.Value.ToString();
                                }
                                IJsonType iNumber = null;
                                // The top-level "number" string becomes the contact's first Phone;
                                // entries from "phones" further down are appended after it.
                                if (jitem.TryGetValue("number", out iNumber) && iNumber != null && iNumber.JsonTypeCode == JsonTypeCode.String)
                                {
                                    var jNumber = iNumber as JsonString;
                                    Phone pho = new Phone();
                                    pho.Number = jNumber.Value;
                                    contactItem.Phones.Add(pho);
                                }
                                // The deduplication key is chosen here, after id and number are
                                // read but before any other field is parsed. When the Identifier
                                // compares to "-1", the key falls back to the contact's
                                // PhoneNumber.
                                string key = contactItem.Identifier;
                                if (key.Compare("-1"))
                                {
                                    key = contactItem.PhoneNumber;
                                }
                                // A repeated key only increments MissCount on the contact already
                                // stored, then skips the rest of this entry, so there is one
                                // object per key. Example: three entries with id 7 give one
                                // contact whose MissCount was incremented twice.
                                if (value.ContactIds.ContainsKey(key))
                                {
                                    value.ContactIds[key].MissCount += 1;
                                    continue;
                                }
                                else
                                {
                                    // The new contact is registered before its remaining fields
                                    // are filled. The dictionary and Contacts share the same
                                    // object, so the later assignments show up in both.
                                    value.ContactIds.Add(key, contactItem);
                                }
                                IJsonType iinfo = null;
                                // Inside "name", "display_name" wins. "given_name" is read only
                                // when the display_name key is absent, so a display_name that
                                // exists but is not a string leaves FirstName as it was.
                                if (jitem.TryGetValue("name", out iinfo) && iinfo != null && iinfo.JsonTypeCode == JsonTypeCode.Object)
                                {
                                    var jinfo = iinfo as JsonObject;
                                    IJsonType igivenName = null;
                                    IJsonType idisplayName = null;
                                    if (jinfo.TryGetValue("display_name", out idisplayName))
                                    {
                                        if (idisplayName != null && idisplayName.JsonTypeCode == JsonTypeCode.String)
                                        {
                                            var jdisplayName = idisplayName as JsonString;
                                            contactItem.FirstName = jdisplayName.Value;
                                        }
                                    }
                                    else if (jinfo.TryGetValue("given_name", out igivenName))
                                    {
                                        if (igivenName != null && igivenName.JsonTypeCode == JsonTypeCode.String)
                                        {
                                            var jgivenName = igivenName as JsonString;
                                            contactItem.FirstName = jgivenName.Value;
                                        }
                                    }
                                    else
                                    {
                                        contactItem.FirstName = string.Empty;
                                    }
                                }
                                // Whatever the "name" object held, an empty or null FirstName ends
                                // up as the text "unknown".
                                if (string.IsNullOrEmpty(contactItem.FirstName))
                                {
                                    contactItem.FirstName = "unknown";//localization
                                }
                                IJsonType inickName = null;
                                if (jitem.TryGetValue("nickname", out inickName) && inickName != null && inickName.JsonTypeCode == JsonTypeCode.String)
                                {
                                    var jnickName = inickName as JsonString;
                                    contactItem.NickName = jnickName.Value;
                                }
                                IJsonType iorg = null;
                                // Only the first element of "org" is read, and only when it is an
                                // object; company, department and title are each optional.
                                if (jitem.TryGetValue("org", out iorg) && iorg != null && iorg.JsonTypeCode == JsonTypeCode.Array)
                                {
                                    var jorg = iorg as JsonArray;
                                    if (jorg.Count > 0)
                                    {
                                        var itemOrg = jorg[0];
                                        if (itemOrg.JsonTypeCode == JsonTypeCode.Object)
                                        {
                                            var jitemOrg = itemOrg as JsonObject;
                                            IJsonType icompanuy = null;
                                            if (jitemOrg.TryGetValue("company", out icompanuy) && icompanuy != null && icompanuy.JsonTypeCode == JsonTypeCode.String)
                                            {
                                                var jcompany = icompanuy as JsonString;
                                                contactItem.CompanyName = jcompany.Value;
                                            }
                                            IJsonType idepartment = null;
                                            if (jitemOrg.TryGetValue("department", out idepartment) && idepartment != null && idepartment.JsonTypeCode == JsonTypeCode.String)
                                            {
                                                var jdepartment = idepartment as JsonString;
                                                contactItem.Department = jdepartment.Value;
                                            }
                                            IJsonType ititile = null;
                                            if (jitemOrg.TryGetValue("title", out ititile) && ititile != null && ititile.JsonTypeCode == JsonTypeCode.String)
                                            {
                                                var jtitile = ititile as JsonString;
                                                contactItem.JobTitle = jtitile.Value;
                                            }
                                        }
                                    }
                                }
                                IJsonType iaddress = null;
                                // Every object in "address" adds one AddressItem, even when both
                                // "label" and "data" are missing; such an item keeps its default
                                // values.
                                if (jitem.TryGetValue("address", out iaddress) && iaddress != null && iaddress.JsonTypeCode == JsonTypeCode.Array)
                                {
                                    var jaddress = iaddress as JsonArray;
                                    for (var j = 0; j < jaddress.Count; j++)
                                    {
                                        var itemAddress = jaddress[j];
                                        if (itemAddress.JsonTypeCode == JsonTypeCode.Object)
                                        {
                                            AddressItem addr = new AddressItem();
                                            var jitemAddress = itemAddress as JsonObject;

                                            IJsonType ilabel = null;
                                            if (jitemAddress.TryGetValue("label", out ilabel) && ilabel != null && ilabel.JsonTypeCode == JsonTypeCode.String)
                                            {
                                                var jlabel = ilabel as JsonString;
                                                addr.Label = jlabel.Value;
                                            }
                                            IJsonType idata = null;
                                            if (jitemAddress.TryGetValue("data", out idata) && idata != null && idata.JsonTypeCode == JsonTypeCode.String)
                                            {
                                                var jdata = idata as JsonString;

                                                addr.Address = jdata.Value;
                                            }
                                            // The Addresses list is created only when the first
                                            // address arrives, so a contact without addresses
                                            // keeps whatever Addresses it started with.
                                            if (contactItem.Addresses == null)
                                            {
                                                contactItem.Addresses = new List<AddressItem>();
                                            }
                                            contactItem.Addresses.Add(addr);
                                        }
                                    }
                                }
                                IJsonType iphoto = null;
                                // "photo" is a Base64 string that ImageHelper turns into an
                                // NSImage.
                                if (jitem.TryGetValue("photo", out iphoto) && iphoto != null && iphoto.JsonTypeCode == JsonTypeCode.String)
                                {
                                    var jphoto = iphoto as JsonString;
                                    contactItem.Photo = ImageHelper.Base64ConvertToNSImage(jphoto.Value);
                                }
                                IJsonType igoup = null;
                                // Each group object adds a (group_id, group_name) pair. A missing
                                // or non-numeric id becomes 0 and a missing name becomes empty, so
                                // a group is never dropped for lacking fields.
                                if (jitem.TryGetValue("groups", out igoup) && igoup != null && igoup.JsonTypeCode == JsonTypeCode.Array)
                                {
                                    var jgroup = igoup as JsonArray;
                                    for (var j = 0; j < jgroup.Count; j++)
                                    {
                                        var itemGroup = jgroup[j];
                                        if (itemGroup.JsonTypeCode == JsonTypeCode.Object)
                                        {
                                            var jitemGroup = itemGroup as JsonObject;
                                            IJsonType igroupName = null;
                                            string groupName = string.Empty;
                                            if (jitemGroup.TryGetValue("group_name", out igroupName) && igroupName != null && igroupName.JsonTypeCode == JsonTypeCode.String)
                                            {
                                                groupName = (igroupName as JsonString).Value;
                                            }
                                            IJsonType igroupId = null;
                                            int groupId = 0;
                                            if (jitemGroup.TryGetValue("group_id", out igroupId) && igroupId != null && igroupId.JsonTypeCode == JsonTypeCode.Number)
                                            {
                                                groupId = System.Convert.ToInt32((igroupId as JsonNumber).Value);
                                            }
                                            if (contactItem.Goups == null)
                                            {
                                                contactItem.Goups = new List<KeyValuePair<int, string>>();
                                            }
                                            contactItem.Goups.Add(new KeyValuePair<int, string>(groupId, groupName));
                                        }
                                    }
                                }
                                IJsonType iphones = null;
                                // Each object in "phones" adds a Phone built from "label" as its
                                // type and "data" as its number; either is empty when absent.
                                if (jitem.TryGetValue("phones", out iphones) && iphones != null && iphones.JsonTypeCode == JsonTypeCode.Array)
                                {
                                    var jphones = iphones as JsonArray;
                                    if (jphones.Count > 0)
                                    {
                                        foreach (var itemPhone in jphones)
                                        {
                                            if (itemPhone.JsonTypeCode == JsonTypeCode.Object)
                                            {
                                                var jitemPhone = itemPhone as JsonObject;
                                                IJsonType inumber = null;
                                                var phoneNumber = string.Empty;
                                                if (jitemPhone.TryGetValue("data", out inumber) && inumber != null && inumber.JsonTypeCode == JsonTypeCode.String)
                                                {
                                                    phoneNumber = (inumber as JsonString).Value;
                                                }
                                                IJsonType itype = null;
                                                var phoneType = string.Empty;
                                                if (jitemPhone.TryGetValue("label", out itype) && itype != null && itype.JsonTypeCode == JsonTypeCode.String)
                                                {
                                                    phoneType = (itype as JsonString).Value;
                                                }
                                                if (contactItem.Phones == null)
                                                {
                                                    contactItem.Phones = new List<Phone>();
                                                }
                                                contactItem.Phones.Add(new Phone(phoneType, phoneNumber));
                                            }
                                        }
                                    }
                                }
                                if (value.Contacts == null)
                                {
                                    value.Contacts = new List<PhoneContact>();
                                }
                                // A contact is appended only for the first occurrence of its key,
                                // because repeats left the loop at the continue above.
                                value.Contacts.Add(contactItem);
                            }
                        }
                    }
                }
            }
        }
    }
}
