namespace GarroVik
{
	/// <summary>
	/// Maps the phone's contact label and protocol numbers to the app's LabelType and IMType. A
	/// number with no matching label gives Other (Custom for relations and IM protocols).
	/// </summary>
	public static class MergeContactVM
	{
		public static LabelType GetPhoneType(PhoneDefine.PhoneType type)
		{
			switch (type)
			{
				case PhoneDefine.PhoneType.Custom: return LabelType.Custom;
				case PhoneDefine.PhoneType.Home: return LabelType.Home;
				case PhoneDefine.PhoneType.Mobile: return LabelType.Mobile;
				case PhoneDefine.PhoneType.Work: return LabelType.Work;
				case PhoneDefine.PhoneType.FaxWork: return LabelType.WorkFax;
				case PhoneDefine.PhoneType.FaxHome: return LabelType.HomeFax;
				case PhoneDefine.PhoneType.Pager: return LabelType.Pager;
				case PhoneDefine.PhoneType.Callback: return LabelType.CALLBACK;
				case PhoneDefine.PhoneType.Car: return LabelType.CAR;
				case PhoneDefine.PhoneType.CompanyMain: return LabelType.COMPANY_MAIN;
				case PhoneDefine.PhoneType.Isdn: return LabelType.ISDN;
				case PhoneDefine.PhoneType.Main: return LabelType.Main;
				case PhoneDefine.PhoneType.OtherFax: return LabelType.OTHER_FAX;
				case PhoneDefine.PhoneType.Radio: return LabelType.RADIO;
				case PhoneDefine.PhoneType.Telex: return LabelType.TELEX;
				case PhoneDefine.PhoneType.TtyTdd: return LabelType.TTY_TDD;
				case PhoneDefine.PhoneType.WorkMobile: return LabelType.WORK_MOBILE;
				case PhoneDefine.PhoneType.WorkPager: return LabelType.WORK_PAGER;
				case PhoneDefine.PhoneType.Assistant: return LabelType.Assistant;
				case PhoneDefine.PhoneType.Mms: return LabelType.MMS;
				default: return LabelType.Other;
			}
		}

		public static LabelType GetEmailType(EmailDefine.EmailType type)
		{
			switch (type)
			{
				case EmailDefine.EmailType.Custom: return LabelType.Custom;
				case EmailDefine.EmailType.Home: return LabelType.Home;
				case EmailDefine.EmailType.Work: return LabelType.Work;
				case EmailDefine.EmailType.Mobile: return LabelType.Mobile;
				default: return LabelType.Other;
			}
		}

		public static LabelType GetEventType(EventDefine.EventType type)
		{
			switch (type)
			{
				case EventDefine.EventType.Custom: return LabelType.Custom;
				case EventDefine.EventType.Anniversary: return LabelType.Anniversary;
				case EventDefine.EventType.Birthday: return LabelType.Birthday;
				default: return LabelType.Other;
			}
		}

		public static LabelType GetRelationType(RelationDefine.RelationType type)
		{
			switch (type)
			{
				case RelationDefine.RelationType.Assistant: return LabelType.Assistant;
				case RelationDefine.RelationType.Brother: return LabelType.Brother;
				case RelationDefine.RelationType.Child: return LabelType.Child;
				case RelationDefine.RelationType.DomesticPartner: return LabelType.DOMESTIC_PARTNER;
				case RelationDefine.RelationType.Father: return LabelType.Father;
				case RelationDefine.RelationType.Friend: return LabelType.Friend;
				case RelationDefine.RelationType.Manager: return LabelType.Manager;
				case RelationDefine.RelationType.Mother: return LabelType.Mother;
				case RelationDefine.RelationType.Parent: return LabelType.Parent;
				case RelationDefine.RelationType.Partner: return LabelType.Partner;
				case RelationDefine.RelationType.ReferredBy: return LabelType.REFERRED_BY;
				case RelationDefine.RelationType.Relative: return LabelType.RELATIVE;
				case RelationDefine.RelationType.Sister: return LabelType.Sister;
				case RelationDefine.RelationType.Spouse: return LabelType.Spouse;
				default: return LabelType.Custom;
			}
		}

		public static LabelType GetWebsiteType(WebsiteDefine.WebsiteType type)
		{
			switch (type)
			{
				case WebsiteDefine.WebsiteType.Custom: return LabelType.Custom;
				case WebsiteDefine.WebsiteType.HomePage: return LabelType.HomePage;
				case WebsiteDefine.WebsiteType.Blog: return LabelType.BLOG;
				case WebsiteDefine.WebsiteType.Profile: return LabelType.PROFILE;
				case WebsiteDefine.WebsiteType.Home: return LabelType.Home;
				case WebsiteDefine.WebsiteType.Work: return LabelType.Work;
				case WebsiteDefine.WebsiteType.Ftp: return LabelType.FTP;
				default: return LabelType.Other;
			}
		}

		public static IMType GetIMType(ExternalAccountType type)
		{
			switch (type)
			{
				case ExternalAccountType.Aim: return IMType.AIM;
				case ExternalAccountType.Msn: return IMType.MSN;
				case ExternalAccountType.Yahoo: return IMType.Yahoo;
				case ExternalAccountType.Skype: return IMType.Skype;
				case ExternalAccountType.QQ: return IMType.QQ;
				case ExternalAccountType.GoogleTalk: return IMType.GoogleTalk;
				case ExternalAccountType.Icq: return IMType.ICQ;
				case ExternalAccountType.Jabber: return IMType.Jabber;
				case ExternalAccountType.NetMeeting: return IMType.NetMeeting;
				default: return IMType.Custom;
			}
		}
	}
}
