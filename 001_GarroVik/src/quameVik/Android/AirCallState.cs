/*
 * Builds an AirCallState from a JSON call-state message. Convert reads the phone number, name,
 * call type and missed-call count from the top-level object, assigns a generated PID and an
 * identifier, and then passes the same object to ConvertContact. ConvertContact reads a contact
 * list under "content", which may be an object or a string holding JSON. It turns each object
 * entry into a PhoneContact with phones, names, organisation, addresses, photo and groups, and
 * appends it to Contacts. An entry repeating an id seen earlier is not added again; the
 * per-instance mDicIdContact map instead raises the first contact's MissCount. Exceptions on this
 * path are logged, and the instance built so far is returned, or null when dict is null.
 */
using System;
using System.Collections.Generic;
using quameVik.CoreFoundation;

namespace quameVik.Android
{
	public class AirCallState : IAirMsg
	{
		private AirDevice mDevice;

		public AirCallStateType CallStateType ;
		
		private string mPID = "-1";
		private string mPIDSrc = "-1";
		private string mIdentifier=string.Empty;
		private string mFrom ="-1";
		private string mPType="-1";
		/// <summary>
		/// Starts as an empty list so Convert can append to it directly; the public setter can
		/// replace it, even with null, which ConvertContact handles by creating a new list before
		/// adding.
		/// </summary>
		private List<PhoneContact> mContacts=new List<PhoneContact>();
		public int MissedCallCount=0;

		public AirCallState()
		{
		}

		public string Identifier { get { return mIdentifier; } set { mIdentifier = value; } }
		public string PID { get { return mPID; } set { mPID = value; } }
			
		public string From { set { mFrom = value; } }
		public AirDevice Device { get { return mDevice; } set { mDevice = value; } }
		public string PType { set { mPType = value; } }
		public List<PhoneContact> Contacts { get { return mContacts; } set { mContacts = value; } }
		
		/// <summary>
		/// Maps a contact Identifier to the first PhoneContact parsed with that id in this message;
		/// ConvertContact consults it to turn a repeated id into a MissCount increment instead of a
		/// second entry.
		/// </summary>
		private Dictionary<string,PhoneContact> mDicIdContact = new Dictionary<string, PhoneContact>();
		public string Name=string.Empty;
		
		public string PhoneNumber=string.Empty;
		public bool IsMuteSuccess=true;
		public bool IsDeclineSuccess=true;
		/// <summary>
		/// Returns null when dict is null; otherwise returns a new instance even when keys are
		/// missing, and those fields keep their defaults: empty strings, MissedCallCount 0 and the
		/// default CallStateType.
		/// </summary>
		public static AirCallState Convert(JsonObject dict)
		{
			AirCallState value = null;
			try
			{
				if (dict != null)
				{
					value = new AirCallState();
					value.PID = AirSMS.CreatePid();
					
					if (dict.ContainsKey("number"))
					{
						value.PhoneNumber = (dict["number"]as JsonString).Value;
						// A number of "-1" is replaced, so {"number":"-1"} gives PhoneNumber
						// "unknown"; any other value is kept as given.
						value.PhoneNumber = value.PhoneNumber == "-1" ? "unknown" : value.PhoneNumber;
					}
		
					if (dict.ContainsKey("name"))
					{
						value.Name = (dict["name"] as JsonString).Value;
					}
					
					if (dict.ContainsKey("type"))
					{
						// The JSON number is a double; the int cast truncates it before the enum
						// conversion, so 2.0 becomes type 2.
						value.CallStateType = (AirCallStateType)(int)(dict["type"] as JsonNumber).Value;
					}
					
					if (dict.ContainsKey("missedCount"))
					{
						value.MissedCallCount = (int)(dict["missedCount"] as JsonNumber).Value;
					}
					
					// Device is not assigned anywhere in this method, so for the instance created
					// here Identifier takes the PID generated above.
					if (value.Device != null)
					{
						value.Identifier = value.Device.DeviceID;
					}
					else
					{
						value.Identifier = value.PID;
					}
					// Runs after the scalar fields, so a failure while reading contacts still
					// leaves number, name, type and count filled on the returned object.
					ConvertContact(value,dict);
				}
			}
			catch (Exception ex)
			{
				// The exception is only logged and value is not reset, so the caller receives
				// whatever was filled before the failure.
				Common.LogException(ex.ToString(), "AirNotify.Convert");
			}
			return value;
		}
		
		/// <summary>
		/// Returns with nothing added when "content" is absent, is neither an object nor a JSON
		/// string, or has no array under "list"; non-object list entries are skipped.
		/// </summary>
		private static void ConvertContact(AirCallState value, JsonObject dict)
		{
			IJsonType content=null;
			if(!dict.TryGetValue("content",out content))
			{
				return;
			}
			
			// A string content is treated as embedded JSON and parsed, so both {"content":{...}}
			// and {"content":"{...}"} reach the object branch below.
			if(content!=null&&content.JsonTypeCode == JsonTypeCode.String)
			{
				JsonString jsoncontent = content as JsonString;
				content=JsonParser.ParseString(jsoncontent.Value);
			}
			
			if (content !=null && content.JsonTypeCode == JsonTypeCode.Object)
			{
				JsonObject joContent = content as JsonObject;
				
				IJsonType entries=null;
				if(!joContent.TryGetValue("list",out entries))
				{
					return;
				}
				
				if(entries.JsonTypeCode!=JsonTypeCode.Array)
				{
					return;
				}
				JsonArray jaEntries=entries as JsonArray;
				for (int i = 0;i<jaEntries.Count;i++)
				{
					IJsonType item=jaEntries[i];
					if(item.JsonTypeCode!= JsonTypeCode.Object)
					{
						continue;
					}
					JsonObject joItem=item as JsonObject;
					PhoneContact ctItem=new PhoneContact();
					IJsonType identifier=null;
					// Only a numeric id is used, in its default string form; for example, 15 gives
					// the key "15".
					if(joItem.TryGetValue("id",out identifier)&&identifier.JsonTypeCode ==JsonTypeCode.Number)
					{
						JsonNumber jnIdentifier=identifier as JsonNumber;
						ctItem.Identifier=jnIdentifier.Value.ToString();
					}
					IJsonType numberType=null;
					// The entry's own "number" becomes the contact's first Phone, ahead of any
					// added later from the "phones" array.
					if(joItem.TryGetValue("number",out numberType)&&numberType.JsonTypeCode == JsonTypeCode.String)
					{
						JsonString jsNumber=numberType as JsonString;
						Phone ph=new Phone();
						ph.Number=jsNumber.Value;
						ctItem.Phones.Add(ph);
					}
					
					// Duplicate check: for list ids 7, 7, 9, the second 7 only raises the stored
					// first contact's MissCount by one and is skipped, leaving two contacts in
					// Contacts. The check runs before name, org and the other fields are read, so
					// a repeat adds nothing else.
					string strTempId=ctItem.Identifier;
					if(value.mDicIdContact.ContainsKey(strTempId))
					{
						value.mDicIdContact[strTempId].MissCount+=1;
						continue;
					}
					else
					{
						value.mDicIdContact.Add(strTempId,ctItem);
					}
					
					IJsonType nameType=null;
					if(joItem.TryGetValue("name",out nameType)&&nameType.JsonTypeCode ==JsonTypeCode.Object)
					{
						JsonObject joName=nameType as JsonObject;
						IJsonType given=null;
						IJsonType display=null;
						// display_name wins over given_name; if display_name exists but is not a
						// string, given_name is not tried and FirstName stays unchanged.
						if(joName.TryGetValue("display_name",out display))
						{
							if (display.JsonTypeCode == JsonTypeCode.String)
							{
								JsonString jsName = display as JsonString;
								ctItem.FirstName = jsName.Value;
							}
						}
						else if(joName.TryGetValue("given_name",out given))
						{
							if (given.JsonTypeCode == JsonTypeCode.String)
							{
								JsonString jsName = given as JsonString;
								ctItem.FirstName = jsName.Value;
							}
						}
						else
						{
						   ctItem.FirstName=string.Empty;
						}
					}
					
					// Any contact still without a name, whether the name object was missing or
					// held an empty value, gets "unknown".
					if (string.IsNullOrEmpty (ctItem.FirstName))
					{
						ctItem.FirstName = "unknown";
					}
					
					IJsonType nickType=null;
					if(joItem.TryGetValue("nickname",out nickType)&&nickType.JsonTypeCode == JsonTypeCode.String)
					{
						JsonString jsNickName=nickType as JsonString;
						ctItem.NickName=jsNickName.Value;
					}
					
					IJsonType orgType=null;
					if(joItem.TryGetValue("org",out orgType)&&orgType.JsonTypeCode == JsonTypeCode.Array)
					{
						JsonArray jaOrgType=orgType as JsonArray;
						// Only the first organisation entry is read; fields it lacks leave the
						// matching contact fields unchanged.
						if(jaOrgType.Count>0)
						{
							IJsonType orgItem=jaOrgType[0];
							if(orgItem.JsonTypeCode == JsonTypeCode.Object)
							{
								JsonObject joOrgItem=orgItem as JsonObject;
								IJsonType typeOrgItem=null;
								if(joOrgItem.TryGetValue("company",out typeOrgItem)&&typeOrgItem.JsonTypeCode == JsonTypeCode.String)
								{
									JsonString jsOrgItem=typeOrgItem as JsonString;
									ctItem.CompanyName=jsOrgItem.Value;
								}
								
								IJsonType typeDepartItem=null;
								if(joOrgItem.TryGetValue("department",out typeDepartItem)&&typeDepartItem.JsonTypeCode == JsonTypeCode.String)
								{
									JsonString jsDepartItem=typeDepartItem as JsonString;
									ctItem.Department=jsDepartItem.Value;
								}
								
								IJsonType typeTitleItem=null;
								if(joOrgItem.TryGetValue("title",out typeTitleItem)&&typeTitleItem.JsonTypeCode == JsonTypeCode.String)
								{
									JsonString jsTitleItem=typeTitleItem as JsonString;
									ctItem.JobTitle=jsTitleItem.Value;
								}
							}
						}
					}
					
					IJsonType addressType=null;
					if(joItem.TryGetValue("address",out addressType)&&addressType.JsonTypeCode == JsonTypeCode.Array)
					{
						JsonArray jaAddressType=addressType as JsonArray;
						// Every object in the address array becomes an AddressItem, even one with
						// neither label nor data; the list is created on the first address.
						for (int j=0;j<jaAddressType.Count;j++)
						{
							IJsonType addrType=jaAddressType[j];
							if(addrType.JsonTypeCode == JsonTypeCode.Object)
							{
							    AddressItem adItem=new AddressItem();
							    JsonObject joAddrItem=addrType as JsonObject;
							    
							    IJsonType typeLabel=null;
							    if(joAddrItem.TryGetValue("label",out typeLabel)&&typeLabel.JsonTypeCode == JsonTypeCode.String)
							    {
							    	JsonString jsLabel=typeLabel as JsonString;
							    	adItem.Label=jsLabel.Value;
							    }
							    
							    IJsonType typeData=null;
							    if(joAddrItem.TryGetValue("data",out typeData)&&typeData.JsonTypeCode == JsonTypeCode.String)
							    {
							    	JsonString jsData=typeData as JsonString;
							    	adItem.Address=jsData.Value;
							    }
							    
							    if(ctItem.Addresses==null)
							    {
							    	ctItem.Addresses=new List<AddressItem>();
							    }
							    ctItem.Addresses.Add(adItem);
							}
						}
					}
					
					IJsonType photoType=null;
					if(joItem.TryGetValue("photo",out photoType)&&photoType.JsonTypeCode == JsonTypeCode.String)
					{
						JsonString jsPhoto=photoType as JsonString;
						// The photo arrives as a string and is passed to
						// AirHelper.ConvertToNSImage, whose result is stored as the contact's
						// Photo.
						ctItem.Photo=AirHelper.ConvertToNSImage(jsPhoto.Value);
					}
					
					IJsonType groupType=null;
					if(joItem.TryGetValue("groups",out groupType)&&groupType.JsonTypeCode == JsonTypeCode.Array)
					{
						JsonArray jaGroupType=groupType as JsonArray;
						for (int j=0;j<jaGroupType.Count;j++)
						{
							IJsonType grpType=jaGroupType[j];
							if(grpType.JsonTypeCode == JsonTypeCode.Object)
							{
								JsonObject joGroupItem=grpType as JsonObject;
								IJsonType typeGroupName=null;
								string gName=string.Empty;
								if(joGroupItem.TryGetValue("group_name",out typeGroupName)&&typeGroupName.JsonTypeCode == JsonTypeCode.String)
								{
									JsonString jsGroupName=typeGroupName as JsonString;
									gName=jsGroupName.Value;
								}
								
								IJsonType typeGroupId=null;
								// A missing or non-numeric group id defaults to 0 and a missing
								// name to an empty string, so each group object is recorded; for
								// example, {"group_name":"Work"} gives (0, "Work").
								int gId=0;
								if(joGroupItem.TryGetValue("group_id",out typeGroupId)&&typeGroupId.JsonTypeCode == JsonTypeCode.Number)
								{
									JsonNumber jnGroupId=typeGroupId as JsonNumber;
									// Convert.ToInt32 rounds the double to the nearest integer and
									// throws for values outside the int range, which ends the
									// parse through Convert's catch.
									gId=System.Convert.ToInt32(jnGroupId.Value);
								}
								
								if(ctItem.Goups==null)
							    {
							    	ctItem.Goups=new List<KeyValuePair<int, string>>();;
							    }
							    ctItem.Goups.Add(new KeyValuePair<int, string>(gId,gName));
							}
						}
					}
					
					IJsonType phoneType=null;
					if(joItem.TryGetValue("phones",out phoneType)&&phoneType.JsonTypeCode==JsonTypeCode.Array)
					{
						JsonArray jaPhoneType=phoneType as JsonArray;
						if(jaPhoneType.Count>0)
						{
							foreach(IJsonType item2 in jaPhoneType)
							{
								if(item2.JsonTypeCode == JsonTypeCode.Object)
								{
									JsonObject joPhoneItem=item2 as JsonObject;
									
									IJsonType numberPhoneType=null;
									string strPhoneNumber=string.Empty;
									if(joPhoneItem.TryGetValue("data",out numberPhoneType)&&numberPhoneType.JsonTypeCode == JsonTypeCode.String)
									{
										JsonString jsData=numberPhoneType as JsonString;
										strPhoneNumber=jsData.Value;
									}
									
									IJsonType labelPhoneType=null;
									string strPhoneLabel=string.Empty;
									if(joPhoneItem.TryGetValue("label",out labelPhoneType)&&labelPhoneType.JsonTypeCode == JsonTypeCode.String)
									{
									   JsonString jsLabel=labelPhoneType as JsonString;
									   strPhoneLabel=jsLabel.Value;
									}
									
									if(ctItem.Phones==null)
									{
										ctItem.Phones=new List<Phone>();
									}
									// Each phone object adds a Phone(label, number), with empty
									// strings for absent fields.
									ctItem.Phones.Add(new Phone(strPhoneLabel,strPhoneNumber));
								}
							}
						}
					}
					
					// Contacts may have been set to null through its setter, so the list is
					// recreated before appending.
					if(value.Contacts==null)
					{
						value.Contacts=new List<PhoneContact>();
					}
					value.Contacts.Add(ctItem);
				}
			}
		}
	}
}
