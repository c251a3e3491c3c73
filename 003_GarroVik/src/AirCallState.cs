/*
 * Builds a call-state message from a parsed JSON object. Convert reads the number, name, state,
 * missed count, duration and call time. ConvertFromContactsString then fills the contact list and
 * the id map from the nested contacts value, which may be a JSON object or a string holding one.
 * Each contact is keyed by its numeric id, or by its phone number when the id matches the default
 * contact id; a repeated key only raises MissCount on the first contact with that key. Name is
 * settled last, and any exception is logged while the partly built object is still returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using GarroVik.AppMsg;
using AppKit;

namespace GarroVik
{
    public class AirCallState:IAirMsg
    {
        public string Name;
        public string PhoneNumber;
        public AirCallStateType CallStateType;
        /// <summary>
        /// Filled from the count key in Convert; it is separate from the per-contact MissCount that
        /// duplicate contact entries increment.
        /// </summary>
        public int MissedCallCount;
        /// <summary>
        /// Both success flags start as true in the constructor, and Convert never changes them.
        /// </summary>
        public bool IsMuteSuccess;
        public bool IsDeclineSuccess;
        public int Duration;
        /// <summary>
        /// Read as a long from the call time key; Convert leaves it at 0 when the key is absent.
        /// </summary>
        public long CallTime { get; set; }
        public string Identifier { get; set; }

        /// <summary>
        /// PID, PIDSrc, From and PType all start at AirConstant.DefaultCallContactId; Convert
        /// replaces PID with a value from AirCommon.CreatePid.
        /// </summary>
        private string _pid = AirConstant.DefaultCallContactId;
        public string PID
        {
            get {
                return _pid;
            }
            set {
                _pid = value;
            }
        }
        private string _pidSrc = AirConstant.DefaultCallContactId;
        public string PIDSrc
        {
            get
            {
                return _pidSrc;
            }
            set
            {
                _pidSrc = value;
            }
        }
        private string _fromId = AirConstant.DefaultCallContactId;
        public string From
        {
            get
            {
                return _fromId;
            }
            set
            {
                _fromId = value;
            }
        }
		AirDevice myDevice;
        public AirDevice Device
        {
            get
            {
                return myDevice;
            }
            set
            {
                myDevice = value;
            }
        }
        private string _pType = AirConstant.DefaultCallContactId;
        public string PType
		{
			get {
				return _pType;
			}
			set {
				_pType = value;
			}
		}
        /// <summary>
        /// Created on first read of Contacts, so the getter hands back an empty list instead of
        /// null, even after the setter stores null.
        /// </summary>
        List<PhoneContact> _mContacts = null;
        public List<PhoneContact> Contacts
        {
            get {
                if(_mContacts == null)
                {
                    _mContacts = new List<PhoneContact> ();
                }
                return _mContacts;
            }
            set
            {
                _mContacts = value;
            }
        }
        /// <summary>
        /// Maps each contact's key (its id, or its phone number as a fallback) to the first
        /// PhoneContact parsed with that key; it is created lazily like Contacts.
        /// </summary>
        Dictionary<string ,PhoneContact> _mContactIds = null;
        public Dictionary<string, PhoneContact> ContactIds
        {
			get
			{
                if (_mContactIds == null)
				{
                    _mContactIds = new Dictionary<string, PhoneContact  > ();
				}
                return _mContactIds;
			}
			set
			{
                _mContactIds = value;
			}
        }

        /// <summary>
        /// Starts with empty strings rather than null, so the IsEmpty checks in Convert have a
        /// value to test when the JSON lacks the name or number keys.
        /// </summary>
        public AirCallState()
        {
            Identifier = "";
            Name = string.Empty;
            PhoneNumber = string.Empty;
            IsMuteSuccess = true;
            IsDeclineSuccess = true;
        }

        /// <summary>
        /// Returns null for a null input; otherwise it returns a new state whose fields stay at
        /// their defaults wherever the matching key is missing.
        /// </summary>
        public static AirCallState Convert(JsonObject dict)
        {
            AirCallState info = null;
            try
            {
                if (dict != null)
                {
                    info = new AirCallState { PID = AirCommon.CreatePid()};					
					if (dict.ContainsKey (AirConstant.Msg_Json_numbers))
					{
						info.PhoneNumber = dict.GetString (AirConstant.Msg_Json_numbers);
					}
                    if (dict.ContainsKey(AirConstant.Msg_Json_nm))
                    {
                        info.Name = dict.GetString(AirConstant.Msg_Json_nm);
                    }
                    if (dict.ContainsKey(AirConstant.Msg_Json_state))
                    {
                        // The state number is cast straight to AirCallStateType, so an unknown
                        // number gives an enum value with no named member, and a non-number value
                        // throws into the catch below.
                        info.CallStateType = (AirCallStateType)((JsonNumber)dict[AirConstant.Msg_Json_state]).Value;
                    }
                    if (dict.ContainsKey(AirConstant.Msg_Json_count))
                    {
                        info.MissedCallCount = dict.GetInt(AirConstant.Msg_Json_count);
                    }
                    if (dict.ContainsKey(AirConstant.Msg_Json_dur))
                    {
                        info.Duration = dict.GetInt(AirConstant.Msg_Json_dur);
                    }
                    if (dict.ContainsKey(AirConstant.Msg_Json_call_dt))
                    {
                        info.CallTime = dict.GetLong(AirConstant.Msg_Json_call_dt);
                    }
					// The fresh object has no Device assigned at this point, so Identifier takes
					// the PID just created.
					if (info.Device != null) {
						info.Identifier = info.Device.DeviceID;
					} else {
						info.Identifier = info.PID;
					}
                    // Contacts are parsed before the name fallback, but that parsing writes only
                    // Contacts and ContactIds and leaves Name unchanged.
                    ConvertFromContactsString (info, dict);

                    // Name fallback order: the nm value, then the phone number, then localized
                    // hidden-contact text. For example, with nm absent and numbers "555", Name
                    // becomes "555"; with both absent, it becomes the hidden-contact text.
                    if (info.Name.IsEmpty())
                    {
                        info.Name = info.PhoneNumber;
                    }
                    if (info.Name.IsEmpty())
                    {
                        info.Name = LocalizationExtensions.LocalString(LcKey.HiddenContact);
                    }
                }
            }
            catch (Exception ex)
            {
                // If a step after construction throws, the exception is logged and info is still
                // returned with the fields set so far.
                Log.Warning(ex, "AirCallState", null);
            }
            return info;
        }
        /// <summary>
        /// Appends contacts found under the c key to callState. When that key is absent, or its
        /// value is neither an object nor a string that parses to one, callState is left unchanged.
        /// </summary>
        static void ConvertFromContactsString(AirCallState callState,JsonObject json)
        {
            IJsonType contactsValue = null;
            if (json.TryGetValue(AirConstant.Msg_Json_c, out contactsValue))
            {
                // A string value is treated as embedded JSON and parsed again, so both a nested
                // object and its serialized text are accepted.
                if(contactsValue != null && contactsValue.JsonTypeCode == JsonTypeCode.String)contactsValue = JsonParser.ParseString((contactsValue as JsonString).Value);
                if (contactsValue != null && contactsValue.JsonTypeCode == JsonTypeCode.Object)
                {
                    JsonObject list = contactsValue as JsonObject;
                    IJsonType contactArrayValue = null;
                    // The contact array sits under the call_ctt key inside the contacts object;
                    // any other shape is ignored.
                    if (list.TryGetValue(AirConstant.Msg_Json_call_ctt, out contactArrayValue) && contactArrayValue != null && contactArrayValue.JsonTypeCode == JsonTypeCode.Array)
                    {
                        JsonArray contactArray = contactArrayValue as JsonArray;
                        for (int i = 0; i < contactArray.Count; i++)
                        {
                            PhoneContact item = new PhoneContact();
                            var contactValue = contactArray[i];
                            // Entries that are not objects are skipped; the PhoneContact created
                            // for them is discarded.
                            if (contactValue.JsonTypeCode == JsonTypeCode.Object)
                            {
                                JsonObject contactObj = contactValue as JsonObject;
								IJsonType idValue = null;
								// A numeric id is stored as the text form of the JsonNumber value,
								// which then serves as the contact's map key.
								if (contactObj.TryGetValue(AirConstant.Msg_Json_contactId, out idValue) && idValue != null && idValue.JsonTypeCode == JsonTypeCode.Number) {
									JsonNumber idNumber = idValue as JsonNumber;
									item.Identifier = idNumber.Value.ToString();
								}
                                IJsonType numberValue = null;
                                // The top-level numbers string on a contact becomes its first
                                // Phone entry, ahead of any entries from the phone array below.
                                if (contactObj.TryGetValue(AirConstant.Msg_Json_numbers, out numberValue) && numberValue != null && numberValue.JsonTypeCode == JsonTypeCode.String)
                                {
                                    JsonString numberString = numberValue as JsonString;
                                    Phone phone = new Phone ();
                                    phone.Number = numberString.Value;
                                    item.Phones.Add(phone);
                                }
                                // A contact whose Identifier matches the default contact id (per
                                // Compare) is keyed by its PhoneNumber instead, so contacts
                                // without an id still get distinct keys when their numbers differ.
                                var autoId = item.Identifier;
                                if (autoId.Compare(AirConstant.DefaultCallContactId))
                                {
                                    autoId = item.PhoneNumber;
                                }
                                // A repeated key is counted rather than stored again. For example,
                                // three entries with id 7 give one contact with MissCount raised
                                // by two, and the details of the second and third entries are
                                // never read.
                                if (callState.ContactIds.ContainsKey(autoId))
                                {
                                    callState.ContactIds[autoId].MissCount += 1;
                                }
                                else
                                {
                                    callState.ContactIds.Add(autoId, item);

                                    IJsonType nameValue = null;
                                    // Only an nm value that is an object is read. Displayname wins
                                    // over first; if the displayname key exists but is not a
                                    // string, first is not consulted.
                                    if (contactObj.TryGetValue(AirConstant.Msg_Json_nm, out nameValue) && nameValue != null && nameValue.JsonTypeCode == JsonTypeCode.Object)
                                    {
                                        JsonObject nameObj = nameValue as JsonObject;
                                        IJsonType firstValue = null;
                                        IJsonType displayValue = null;
                                        if (nameObj.TryGetValue(AirConstant.Msg_Json_displayname, out displayValue))
                                        {
                                            if (displayValue != null && displayValue.JsonTypeCode == JsonTypeCode.String)
                                            {
                                                JsonString displayString = displayValue as JsonString;
                                                item.FirstName = displayString.Value;
                                            }
                                        }
                                        else if (nameObj.TryGetValue(AirConstant.Msg_Json_first, out firstValue))
                                        {
                                            if (firstValue != null && firstValue.JsonTypeCode == JsonTypeCode.String)
                                            {
                                                JsonString firstString = firstValue as JsonString;
                                                item.FirstName = firstString.Value;
                                            }
                                        }
                                        else
                                        {
                                            item.FirstName = string.Empty;
                                        }
                                    }
                                    // A contact left without a name, including one whose nm is
                                    // missing or not an object, gets LcKey.Unkonwn as its first
                                    // name.
                                    if (string.IsNullOrEmpty(item.FirstName))
                                    {
                                        item.FirstName = LcKey.Unkonwn;
                                    }

                                    IJsonType nickValue = null;
                                    if (contactObj.TryGetValue(AirConstant.Msg_Json_nickname, out nickValue) && nickValue != null && nickValue.JsonTypeCode == JsonTypeCode.String)
                                    {
                                        JsonString nickString = nickValue as JsonString;
                                        item.NickName = nickString.Value;
                                    }
                                    IJsonType orgValue = null;
                                    if (contactObj.TryGetValue(AirConstant.Msg_Json_org, out orgValue) && orgValue != null && orgValue.JsonTypeCode == JsonTypeCode.Array)
                                    {
                                        JsonArray orgArray = orgValue as JsonArray;
                                        // Only the first organization entry is used, and only when
                                        // it is an object. Its name, department and title are each
                                        // set only when present as strings.
                                        if (orgArray.Count > 0)
                                        {
                                            IJsonType orgItem = orgArray [0];
                                            if (orgItem.JsonTypeCode == JsonTypeCode.Object)
                                            {
                                                JsonObject orgObj = orgItem as JsonObject;
                                                IJsonType orgNameValue = null;
                                                if (orgObj.TryGetValue(AirConstant.Msg_Json_orgName, out orgNameValue) && orgNameValue != null && orgNameValue.JsonTypeCode == JsonTypeCode.String)
                                                {
                                                    JsonString orgNameString = orgNameValue as JsonString;
                                                    item.CompanyName = orgNameString.Value;
                                                }
                                                IJsonType departValue = null;
                                                if (orgObj.TryGetValue(AirConstant.Msg_Json_depart, out departValue) && departValue != null && departValue.JsonTypeCode == JsonTypeCode.String)
                                                {
                                                    JsonString departString = departValue as JsonString;
                                                    item.Department = departString.Value;
                                                }
                                                IJsonType titleValue = null;
                                                if (orgObj.TryGetValue(AirConstant.Msg_Json_title, out titleValue) && titleValue != null && titleValue.JsonTypeCode == JsonTypeCode.String)
                                                {
                                                    JsonString titleString = titleValue as JsonString;
                                                    item.JobTitle = titleString.Value;
                                                }
                                            }
                                        }
                                    }
                                    IJsonType addressValue = null;
                                    if (contactObj.TryGetValue(AirConstant.Msg_Json_address, out addressValue) && addressValue != null && addressValue.JsonTypeCode == JsonTypeCode.Array)
                                    {
                                        JsonArray addressArray = addressValue as JsonArray;
                                        // Each object entry becomes an AddressItem with optional
                                        // label and address; non-object entries are skipped and
                                        // the list is created on the first address.
                                        for (int j = 0; j < addressArray.Count; j++)
                                        {
											var addressItemValue = addressArray [j];
                                            
                                            if (addressItemValue.JsonTypeCode == JsonTypeCode.Object)
                                            {
                                                AddressItem address = new AddressItem();
                                                JsonObject addressObj = addressItemValue as JsonObject;
                                                IJsonType labelValue = null;
                                                if (addressObj.TryGetValue(AirConstant.Msg_Json_label, out labelValue) && labelValue != null && labelValue.JsonTypeCode == JsonTypeCode.String)
                                                {
                                                    JsonString labelString = labelValue as JsonString;
                                                    address.Label = labelString.Value;
                                                }
                                                IJsonType addValue = null;
                                                if (addressObj.TryGetValue(AirConstant.Msg_Json_add, out addValue) && addValue != null && addValue.JsonTypeCode == JsonTypeCode.String)
                                                {
                                                    JsonString addString = addValue as JsonString;
                                                    address.Address = addString.Value;
                                                }
                                                if (item.Addresses == null)
                                                {
                                                    item.Addresses = new List<AddressItem>();
                                                }
                                                item.Addresses.Add(address);
                                            }
                                        }
                                    }
                                    IJsonType photoValue = null;
                                    if (contactObj.TryGetValue(AirConstant.Msg_Json_contactPhoto, out photoValue) && photoValue != null && photoValue.JsonTypeCode == JsonTypeCode.String)
                                    {
                                        JsonString photoString = photoValue as JsonString;
                                        // The photo arrives as a base64 string and is turned into
                                        // an NSImage by ImageHelper.
                                        item.Photo = ImageHelper.Base64ConvertToNSImage(photoString.Value);
                                    }

                                    IJsonType groupValue = null;
                                    if (contactObj.TryGetValue(AirConstant.Msg_Json_group, out groupValue) && groupValue != null && groupValue.JsonTypeCode == JsonTypeCode.Array)
                                    {
                                        JsonArray groupArray = groupValue as JsonArray;
                                        for (int j = 0; j < groupArray.Count; j++)
                                        {
											var groupItem = groupArray[j];

											if (groupItem.JsonTypeCode == JsonTypeCode.Object)
                                            {
                                                JsonObject groupObj = groupItem as JsonObject;
                                                IJsonType groupNameValue = null;
                                                var gName = string.Empty;
                                                if (groupObj.TryGetValue(AirConstant.Msg_Json_nm, out groupNameValue) && groupNameValue != null && groupNameValue.JsonTypeCode == JsonTypeCode.String)
                                                {
                                                    gName = (groupNameValue as JsonString).Value;
                                                }
                                                IJsonType groupIdValue = null;
                                                // A group entry is added even when fields are
                                                // missing, defaulting to id 0 and an empty name. The
                                                // number is converted with System.Convert because
                                                // the enclosing class defines its own Convert.
                                                var gId = 0;
                                                if (groupObj.TryGetValue(AirConstant.Msg_Json_groupId, out groupIdValue) && groupIdValue != null && groupIdValue.JsonTypeCode == JsonTypeCode.Number)
                                                {
                                                    gId = System.Convert.ToInt32((groupIdValue as JsonNumber).Value);
                                                }
                                                if (item.Goups == null)
                                                {
                                                    item.Goups = new List<KeyValuePair<int, string>>();
                                                }
                                                item.Goups.Add(new KeyValuePair<int, string>(gId, gName));
                                            }
                                        }
                                    }


                                    // Phone entries reuse the add and label keys that addresses
                                    // use, for the number and the type. For example, numbers "123"
                                    // plus two object phone entries yield three Phones on the
                                    // contact.
                                    IJsonType phoneValue = null;
                                    if(contactObj.TryGetValue(AirConstant.Msg_Json_phone, out phoneValue) && phoneValue != null && phoneValue.JsonTypeCode == JsonTypeCode.Array)
                                    {
                                        JsonArray phoneArray = phoneValue as JsonArray;
                                        if (phoneArray.Count > 0)
                                        {
                                            foreach (var v in phoneArray)
                                            {

												if (v.JsonTypeCode == JsonTypeCode.Object) {
													JsonObject phoneObj = v as JsonObject;
													IJsonType phoneNumberValue = null;
													var vNum = string.Empty;
													if (phoneObj.TryGetValue (AirConstant.Msg_Json_add, out phoneNumberValue) && phoneNumberValue != null && phoneNumberValue.JsonTypeCode == JsonTypeCode.String) {
														vNum = (phoneNumberValue as JsonString).Value;
													}
													IJsonType phoneTypeValue = null;
													var vType = string.Empty;
													if (phoneObj.TryGetValue (AirConstant.Msg_Json_label, out phoneTypeValue) && phoneTypeValue != null && phoneTypeValue.JsonTypeCode == JsonTypeCode.String) {
														vType = (phoneTypeValue as JsonString).Value;
													}
													if (item.Phones == null) {
														item.Phones = new List<Phone> ();
													}
													item.Phones.Add (new Phone (vType, vNum));
												}
                                            }
                                        }
                                    }
                                    if (callState.Contacts == null)
                                    {
                                        callState.Contacts = new List<PhoneContact>();
                                    }
                                    // Only the first contact for each key reaches this point, so
                                    // Contacts holds unique contacts in arrival order, and
                                    // ContactIds indexes the same objects.
                                    callState.Contacts.Add(item);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
