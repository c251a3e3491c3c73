/*
 * Holds the data for SMS messages: a picture attachment record, a set of message and thread
 * counts, and AirSMS, which adds device-side identifiers to SMSMessage. AirSMS gets its values in
 * one of two ways. Parse reads an incoming JSON object and copies each known key only when it is
 * present, leaving the constructor's defaults otherwise. The two Create overloads build an
 * outgoing message that is marked as sent and queued, and stamped with the current time.
 */
using System;
using System.Collections.Generic;
using AppKit;
using Serilog;

namespace GarroVik
{
	public class SMSMessagePic
	{
		private string picId;

		private string picPath;

		private string picPathOnPC;

		private MediaTypeEnum mediaClass;

		private string type;

		private string partId;

		private NSImage nsPicture;

		public string PicID
		{
			get { return picId; }
			set { picId = value; }
		}

		public string PicPath
		{
			get { return picPath; }
			set { picPath = value; }
		}

		public string PicPathOnPC
		{
			get { return picPathOnPC; }
			set { picPathOnPC = value; }
		}

		public MediaTypeEnum Class
		{
			get { return mediaClass; }
			set { mediaClass = value; }
		}

		public string Type
		{
			get { return type; }
			set { type = value; }
		}

		public string PartID
		{
			get { return partId; }
			set { partId = value; }
		}

		public NSImage NSPicture
		{
			get { return nsPicture; }
			set { nsPicture = value; }
		}

		/// <summary>
		/// Sets every string to empty rather than null and the class to Image, so a picture built
		/// without parsing can be read without null checks.
		/// </summary>
		public SMSMessagePic()
		{
			PicID = "";
			PicPath = "";
			PicPathOnPC = "";
			Class = MediaTypeEnum.Image;
			Type = "";
			PartID = "";
			NSPicture = null;
		}
	}

	/// <summary>
	/// Plain counters for messages and threads; the empty constructor leaves every count at zero
	/// until a caller sets it.
	/// </summary>
	public class AirSMSOverview
	{
		private int all;

		private int unRead;

		private int draft;

		private int error;

		private int threadCount;

		private int threadUnreadCount;

		private int threadDraftCount;

		private int threadFailCount;

		public int All
		{
			get { return all; }
			set { all = value; }
		}

		public int UnRead
		{
			get { return unRead; }
			set { unRead = value; }
		}

		public int Draft
		{
			get { return draft; }
			set { draft = value; }
		}

		public int Error
		{
			get { return error; }
			set { error = value; }
		}

		public int ThreadCount
		{
			get { return threadCount; }
			set { threadCount = value; }
		}

		public int ThreadUnreadCount
		{
			get { return threadUnreadCount; }
			set { threadUnreadCount = value; }
		}

		public int ThreadDraftCount
		{
			get { return threadDraftCount; }
			set { threadDraftCount = value; }
		}

		public int ThreadFailCount
		{
			get { return threadFailCount; }
			set { threadFailCount = value; }
		}

		public AirSMSOverview()
		{
		}
	}

	public class AirSMS : SMSMessage, IAirMsg
	{
		public NSImage Icon;

		private string pid;

		private string pidSrc;

		private string identifier;

		private bool canRefreshSMS;

		private AirDevice device;

		private string from;

		private string pType;

		public bool CanRefreshSMS
		{
			get { return canRefreshSMS; }
			set { canRefreshSMS = value; }
		}

		public AirDevice Device
		{
			get { return device; }
			set { device = value; }
		}

		public string Identifier
		{
			get { return identifier; }
			set { identifier = value; }
		}

		public string PID
		{
			get { return pid; }
			set { pid = value; }
		}

		public string PIDSrc
		{
			get { return pidSrc; }
			set { pidSrc = value; }
		}

		public string From
		{
			get { return from; }
			set { from = value; }
		}

		public string PType
		{
			get { return pType; }
			set { pType = value; }
		}

		/// <summary>
		/// The package of the app the message came in through, sent back as "pkgName" with a verify message.
		/// </summary>
		public string AddrPackage { get; set; } = "";

		/// <summary>
		/// The message's phone numbers: PhoneNumber split at commas and semicolons.
		/// </summary>
		public List<string> GetPhones()
		{
			// Empty pieces are dropped, so "a,b;;c" gives [a, b, c], and a null PhoneNumber gives
			// an empty list instead of throwing.
			return new List<string>((PhoneNumber ?? "").Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries));
		}

		/// <summary>
		/// Returns null when dict is null or when any read throws. If a key such as "groups_id"
		/// holds a non-number, the as-cast yields null and .Value throws, so the catch discards the
		/// whole message rather than only that field.
		/// </summary>
		public static AirSMS Parse(JsonObject dict)
		{
			AirSMS airSMS = null;
			try
			{
				if (dict != null)
				{
					airSMS = new AirSMS { PID = AirCommon.CreatePid() };
					if (dict.ContainsKey("phones_num"))
					{
						airSMS.PhoneNumber = LocalizationExtensions.GetString(dict, "phones_num", false);
					}
					if (dict.ContainsKey("phones_name"))
					{
						airSMS.Title = LocalizationExtensions.GetString(dict, "phones_name", false);
					}
					if (dict.ContainsKey("content"))
					{
						airSMS.Content = LocalizationExtensions.GetString(dict, "content", false);
					}
					if (dict.ContainsKey("time"))
					{
						// Timestamp is read as a long, the same scale Create fills from
						// CurrentUnixMilliseconds.
						airSMS.Timestamp = LocalizationExtensions.GetLong(dict, "time");
					}
					if (dict.ContainsKey("groups_id"))
					{
						airSMS.GroupID = (dict["groups_id"] as JsonNumber).Value.ToString();
					}
					if (dict.ContainsKey("msg_id"))
					{
						airSMS.MessageRowID = (dict["msg_id"] as JsonNumber).Value.ToString();
					}
					// "id" is read after "msg_id", so when both are present "id" decides
					// MessageRowID.
					if (dict.ContainsKey("id"))
					{
						airSMS.MessageRowID = (dict["id"] as JsonNumber).Value.ToString();
					}
					if (dict.ContainsKey("avatar"))
					{
						airSMS.Icon = ImageHelper.Base64ConvertToNSImage((dict["avatar"] as JsonString).Value);
					}
					// Guessed key: the one the verify message sends the package back under.
					if (dict.ContainsKey("pkgName"))
					{
						airSMS.AddrPackage = LocalizationExtensions.GetString(dict, "pkgName", false);
					}
					if (dict.ContainsKey("type"))
					{
						// The integer is cast straight to SMSTypeEnum without a range check, so a
						// number outside the enum is kept as an unnamed value.
						airSMS.SMSType = (SMSTypeEnum)LocalizationExtensions.GetInt(dict, "type");
					}
					// PID ends up equal to the row id, so a parsed message's PID matches its
					// MessageRowID.
					airSMS.PID = airSMS.MessageRowID;
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "AirSMS TryParse failed.", Array.Empty<object>());
				airSMS = null;
			}
			return airSMS;
		}

		/// <summary>
		/// Builds an outgoing message with no Group reference. IsSend true and SMSType Queued mark
		/// it as not yet delivered, and PIDSrc "0" matches the constructor default.
		/// </summary>
		public static AirSMS Create(AirDevice dev, string phoneNumber, string groupID, string strContent)
		{
			return new AirSMS
			{
				PhoneNumber = phoneNumber,
				Content = strContent,
				GroupID = groupID,
				PIDSrc = "0",
				Device = dev,
				Timestamp = DateTimeHelper.CurrentUnixMilliseconds,
				IsSend = true,
				SMSType = SMSTypeEnum.Queued
			};
		}

		/// <summary>
		/// Same as the overload above, but the number and group id come from smsGroup. The group
		/// itself is kept in Group.
		/// </summary>
		public static AirSMS Create(AirDevice dev, AirSMSGroup smsGroup, string strContent)
		{
			return new AirSMS
			{
				PhoneNumber = smsGroup.PhoneNumber,
				Content = strContent,
				GroupID = smsGroup.GroupId,
				PIDSrc = "0",
				Device = dev,
				Timestamp = DateTimeHelper.CurrentUnixMilliseconds,
				IsSend = true,
				SMSType = SMSTypeEnum.Queued,
				Group = smsGroup
			};
		}

		/// <summary>
		/// The identifiers start as "0" and Identifier as empty, so a message that Parse or Create
		/// does not fill still has non-null values.
		/// </summary>
		public AirSMS()
		{
			pid = "0";
			pidSrc = "0";
			identifier = "";
			from = "0";
			pType = "0";
		}
	}
}
