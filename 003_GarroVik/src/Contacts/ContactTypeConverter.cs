/*
 * Translates between the shared LabelType and IMType values and the per-kind label enums for phone
 * numbers, emails, events, IM protocols, relations and websites, with one static method per
 * direction. Each method is a single switch: every listed case maps to its counterpart, and any
 * other value falls to a default that yields the target enum's Custom value. Because LabelType is
 * shared, labels such as Home, Other or Assistant are valid for several kinds, while a label
 * belonging to another kind turns into Custom. The methods hold no state and can be called in any
 * order.
 */
using GarroVik;
using SeldeVia;
using Serilog.Events;

namespace Contacts
{
	internal class ContactTypeConverter
	{
		/// <summary>
		/// Maps each of the twenty listed phone types to its LabelType. Any other PhoneLabelType,
		/// TYPE_CUSTOM included, becomes LabelType.Custom.
		/// </summary>
		public static LabelType PhoneTypeToLabel(PhoneLabelType value)
		{
			LabelType result = LabelType.Home;
			switch (value)
			{
			case PhoneLabelType.TYPE_ASSISTANT:
				result = LabelType.Assistant;
				break;
			case PhoneLabelType.TYPE_CALLBACK:
				result = LabelType.CALLBACK;
				break;
			case PhoneLabelType.TYPE_CAR:
				result = LabelType.CAR;
				break;
			case PhoneLabelType.TYPE_COMPANY_MAIN:
				result = LabelType.COMPANY_MAIN;
				break;
			case PhoneLabelType.TYPE_FAX_HOME:
				result = LabelType.HomeFax;
				break;
			case PhoneLabelType.TYPE_FAX_WORK:
				result = LabelType.WorkFax;
				break;
			case PhoneLabelType.TYPE_HOME:
				result = LabelType.Home;
				break;
			case PhoneLabelType.TYPE_ISDN:
				result = LabelType.ISDN;
				break;
			case PhoneLabelType.TYPE_MAIN:
				result = LabelType.Main;
				break;
			case PhoneLabelType.TYPE_MMS:
				result = LabelType.MMS;
				break;
			case PhoneLabelType.TYPE_MOBILE:
				result = LabelType.Mobile;
				break;
			case PhoneLabelType.TYPE_OTHER:
				result = LabelType.Other;
				break;
			case PhoneLabelType.TYPE_OTHER_FAX:
				result = LabelType.OTHER_FAX;
				break;
			case PhoneLabelType.TYPE_PAGER:
				result = LabelType.Pager;
				break;
			case PhoneLabelType.TYPE_RADIO:
				result = LabelType.RADIO;
				break;
			case PhoneLabelType.TYPE_TELEX:
				result = LabelType.TELEX;
				break;
			case PhoneLabelType.TYPE_TTY_TDD:
				result = LabelType.TTY_TDD;
				break;
			case PhoneLabelType.TYPE_WORK:
				result = LabelType.Work;
				break;
			case PhoneLabelType.TYPE_WORK_MOBILE:
				result = LabelType.WORK_MOBILE;
				break;
			case PhoneLabelType.TYPE_WORK_PAGER:
				result = LabelType.WORK_PAGER;
				break;
			// Round trip: TYPE_CUSTOM gives Custom here, and LabelToPhoneType(Custom) reaches its
			// own default and gives TYPE_CUSTOM again, so custom phone types survive both
			// directions.
			default:
				result = LabelType.Custom;
				break;
			}
			return result;
		}

		public static PhoneLabelType LabelToPhoneType(LabelType value)
		{
			PhoneLabelType result = PhoneLabelType.TYPE_HOME;
			switch (value)
			{
			case LabelType.Assistant:
				result = PhoneLabelType.TYPE_ASSISTANT;
				break;
			case LabelType.CALLBACK:
				result = PhoneLabelType.TYPE_CALLBACK;
				break;
			case LabelType.CAR:
				result = PhoneLabelType.TYPE_CAR;
				break;
			case LabelType.COMPANY_MAIN:
				result = PhoneLabelType.TYPE_COMPANY_MAIN;
				break;
			case LabelType.HomeFax:
				result = PhoneLabelType.TYPE_FAX_HOME;
				break;
			case LabelType.WorkFax:
				result = PhoneLabelType.TYPE_FAX_WORK;
				break;
			case LabelType.Home:
				result = PhoneLabelType.TYPE_HOME;
				break;
			case LabelType.ISDN:
				result = PhoneLabelType.TYPE_ISDN;
				break;
			case LabelType.Main:
				result = PhoneLabelType.TYPE_MAIN;
				break;
			case LabelType.MMS:
				result = PhoneLabelType.TYPE_MMS;
				break;
			case LabelType.Mobile:
				result = PhoneLabelType.TYPE_MOBILE;
				break;
			case LabelType.Other:
				result = PhoneLabelType.TYPE_OTHER;
				break;
			case LabelType.OTHER_FAX:
				result = PhoneLabelType.TYPE_OTHER_FAX;
				break;
			case LabelType.Pager:
				result = PhoneLabelType.TYPE_PAGER;
				break;
			case LabelType.RADIO:
				result = PhoneLabelType.TYPE_RADIO;
				break;
			case LabelType.TELEX:
				result = PhoneLabelType.TYPE_TELEX;
				break;
			case LabelType.TTY_TDD:
				result = PhoneLabelType.TYPE_TTY_TDD;
				break;
			case LabelType.Work:
				result = PhoneLabelType.TYPE_WORK;
				break;
			case LabelType.WORK_MOBILE:
				result = PhoneLabelType.TYPE_WORK_MOBILE;
				break;
			case LabelType.WORK_PAGER:
				result = PhoneLabelType.TYPE_WORK_PAGER;
				break;
			// Also reached by LabelType.None, the value a new LabelItem starts with, and by
			// LabelType.Custom.
			default:
				result = PhoneLabelType.TYPE_CUSTOM;
				break;
			}
			return result;
		}

		/// <summary>
		/// Only home, mobile, other and work are named here. Every other EmailLabelType,
		/// TYPE_CUSTOM included, becomes LabelType.Custom.
		/// </summary>
		public static LabelType EmailTypeToLabel(EmailLabelType value)
		{
			LabelType result = LabelType.Home;
			switch (value)
			{
			case EmailLabelType.TYPE_HOME:
				result = LabelType.Home;
				break;
			case EmailLabelType.TYPE_MOBILE:
				result = LabelType.Mobile;
				break;
			case EmailLabelType.TYPE_OTHER:
				result = LabelType.Other;
				break;
			case EmailLabelType.TYPE_WORK:
				result = LabelType.Work;
				break;
			default:
				result = LabelType.Custom;
				break;
			}
			return result;
		}

		/// <summary>
		/// Inverse of EmailTypeToLabel. Phone-only labels such as Main or Pager have no email
		/// counterpart and give TYPE_CUSTOM.
		/// </summary>
		public static EmailLabelType LabelToEmailType(LabelType value)
		{
			EmailLabelType result = EmailLabelType.TYPE_HOME;
			switch (value)
			{
			case LabelType.Home:
				result = EmailLabelType.TYPE_HOME;
				break;
			case LabelType.Mobile:
				result = EmailLabelType.TYPE_MOBILE;
				break;
			case LabelType.Other:
				result = EmailLabelType.TYPE_OTHER;
				break;
			case LabelType.Work:
				result = EmailLabelType.TYPE_WORK;
				break;
			default:
				result = EmailLabelType.TYPE_CUSTOM;
				break;
			}
			return result;
		}

		/// <summary>
		/// Anniversary, birthday and other map one to one; any other EventLabelType becomes
		/// LabelType.Custom.
		/// </summary>
		public static LabelType EventTypeToLabel(EventLabelType value)
		{
			LabelType result = LabelType.Anniversary;
			switch (value)
			{
			case EventLabelType.TYPE_ANNIVERSARY:
				result = LabelType.Anniversary;
				break;
			case EventLabelType.TYPE_BIRTHDAY:
				result = LabelType.Birthday;
				break;
			case EventLabelType.TYPE_OTHER:
				result = LabelType.Other;
				break;
			default:
				result = LabelType.Custom;
				break;
			}
			return result;
		}

		/// <summary>
		/// Inverse of EventTypeToLabel. Other is shared with the phone, email and website mappings,
		/// so an Other label converts in every kind, while Home gives TYPE_CUSTOM here.
		/// </summary>
		public static EventLabelType LabelToEventType(LabelType value)
		{
			EventLabelType result = EventLabelType.TYPE_ANNIVERSARY;
			switch (value)
			{
			case LabelType.Anniversary:
				result = EventLabelType.TYPE_ANNIVERSARY;
				break;
			case LabelType.Birthday:
				result = EventLabelType.TYPE_BIRTHDAY;
				break;
			case LabelType.Other:
				result = EventLabelType.TYPE_OTHER;
				break;
			default:
				result = EventLabelType.TYPE_CUSTOM;
				break;
			}
			return result;
		}

		/// <summary>
		/// Unlike the other pairs, IM protocols map to IMType rather than LabelType. The nine named
		/// protocols map one to one; PROTOCOL_CUSTOM and any other value become IMType.Custom.
		/// </summary>
		public static IMType ImProtocolToImType(IMLabelType value)
		{
			IMType result = IMType.AIM;
			switch (value)
			{
			case IMLabelType.PROTOCOL_AIM:
				result = IMType.AIM;
				break;
			case IMLabelType.PROTOCOL_GOOGLE_TALK:
				result = IMType.GoogleTalk;
				break;
			case IMLabelType.PROTOCOL_ICQ:
				result = IMType.ICQ;
				break;
			case IMLabelType.PROTOCOL_JABBER:
				result = IMType.Jabber;
				break;
			case IMLabelType.PROTOCOL_MSN:
				result = IMType.MSN;
				break;
			case IMLabelType.PROTOCOL_NETMEETING:
				result = IMType.NetMeeting;
				break;
			case IMLabelType.PROTOCOL_QQ:
				result = IMType.QQ;
				break;
			case IMLabelType.PROTOCOL_SKYPE:
				result = IMType.Skype;
				break;
			case IMLabelType.PROTOCOL_YAHOO:
				result = IMType.Yahoo;
				break;
			default:
				result = IMType.Custom;
				break;
			}
			return result;
		}

		/// <summary>
		/// Inverse of ImProtocolToImType. IMType.Custom and any unnamed IMType give
		/// PROTOCOL_CUSTOM.
		/// </summary>
		public static IMLabelType ImTypeToImProtocol(IMType value)
		{
			IMLabelType result = IMLabelType.PROTOCOL_AIM;
			switch (value)
			{
			case IMType.AIM:
				result = IMLabelType.PROTOCOL_AIM;
				break;
			case IMType.GoogleTalk:
				result = IMLabelType.PROTOCOL_GOOGLE_TALK;
				break;
			case IMType.ICQ:
				result = IMLabelType.PROTOCOL_ICQ;
				break;
			case IMType.Jabber:
				result = IMLabelType.PROTOCOL_JABBER;
				break;
			case IMType.MSN:
				result = IMLabelType.PROTOCOL_MSN;
				break;
			case IMType.NetMeeting:
				result = IMLabelType.PROTOCOL_NETMEETING;
				break;
			case IMType.QQ:
				result = IMLabelType.PROTOCOL_QQ;
				break;
			case IMType.Skype:
				result = IMLabelType.PROTOCOL_SKYPE;
				break;
			case IMType.Yahoo:
				result = IMLabelType.PROTOCOL_YAHOO;
				break;
			default:
				result = IMLabelType.PROTOCOL_CUSTOM;
				break;
			}
			return result;
		}

		/// <summary>
		/// Fourteen relation types map to LabelType, and the rest become Custom. Assistant is the
		/// same LabelType value the phone mapping uses for TYPE_ASSISTANT, so one label converts to
		/// either kind.
		/// </summary>
		public static LabelType RelationTypeToLabel(RelationLabelType value)
		{
			LabelType result = LabelType.Parent;
			switch (value)
			{
			case RelationLabelType.TYPE_ASSISTANT:
				result = LabelType.Assistant;
				break;
			case RelationLabelType.TYPE_BROTHER:
				result = LabelType.Brother;
				break;
			case RelationLabelType.TYPE_CHILD:
				result = LabelType.Child;
				break;
			case RelationLabelType.TYPE_DOMESTIC_PARTNER:
				result = LabelType.DOMESTIC_PARTNER;
				break;
			case RelationLabelType.TYPE_FATHER:
				result = LabelType.Father;
				break;
			case RelationLabelType.TYPE_FRIEND:
				result = LabelType.Friend;
				break;
			case RelationLabelType.TYPE_MANAGER:
				result = LabelType.Manager;
				break;
			case RelationLabelType.TYPE_MOTHER:
				result = LabelType.Mother;
				break;
			case RelationLabelType.TYPE_PARENT:
				result = LabelType.Parent;
				break;
			case RelationLabelType.TYPE_PARTNER:
				result = LabelType.Partner;
				break;
			case RelationLabelType.TYPE_REFERRED_BY:
				result = LabelType.REFERRED_BY;
				break;
			case RelationLabelType.TYPE_RELATIVE:
				result = LabelType.RELATIVE;
				break;
			case RelationLabelType.TYPE_SISTER:
				result = LabelType.Sister;
				break;
			case RelationLabelType.TYPE_SPOUSE:
				result = LabelType.Spouse;
				break;
			default:
				result = LabelType.Custom;
				break;
			}
			return result;
		}

		/// <summary>
		/// Inverse of RelationTypeToLabel. Example: Mother gives TYPE_MOTHER, which converts back
		/// to Mother, while Mobile has no relation case and gives TYPE_CUSTOM.
		/// </summary>
		public static RelationLabelType LabelToRelationType(LabelType value)
		{
			RelationLabelType result = RelationLabelType.TYPE_PARENT;
			switch (value)
			{
			case LabelType.Assistant:
				result = RelationLabelType.TYPE_ASSISTANT;
				break;
			case LabelType.Brother:
				result = RelationLabelType.TYPE_BROTHER;
				break;
			case LabelType.Child:
				result = RelationLabelType.TYPE_CHILD;
				break;
			case LabelType.DOMESTIC_PARTNER:
				result = RelationLabelType.TYPE_DOMESTIC_PARTNER;
				break;
			case LabelType.Father:
				result = RelationLabelType.TYPE_FATHER;
				break;
			case LabelType.Friend:
				result = RelationLabelType.TYPE_FRIEND;
				break;
			case LabelType.Manager:
				result = RelationLabelType.TYPE_MANAGER;
				break;
			case LabelType.Mother:
				result = RelationLabelType.TYPE_MOTHER;
				break;
			case LabelType.Parent:
				result = RelationLabelType.TYPE_PARENT;
				break;
			case LabelType.Partner:
				result = RelationLabelType.TYPE_PARTNER;
				break;
			case LabelType.REFERRED_BY:
				result = RelationLabelType.TYPE_REFERRED_BY;
				break;
			case LabelType.RELATIVE:
				result = RelationLabelType.TYPE_RELATIVE;
				break;
			case LabelType.Sister:
				result = RelationLabelType.TYPE_SISTER;
				break;
			case LabelType.Spouse:
				result = RelationLabelType.TYPE_SPOUSE;
				break;
			default:
				result = RelationLabelType.TYPE_CUSTOM;
				break;
			}
			return result;
		}

		/// <summary>
		/// Seven URL types map to LabelType, and the rest become Custom. TYPE_HOME and
		/// TYPE_HOMEPAGE stay distinct, as Home and HomePage, so both survive a round trip.
		/// </summary>
		public static LabelType WebsiteTypeToLabel(UrlLabelType value)
		{
			LabelType result = LabelType.HomePage;
			switch (value)
			{
			case UrlLabelType.TYPE_BLOG:
				result = LabelType.BLOG;
				break;
			case UrlLabelType.TYPE_FTP:
				result = LabelType.FTP;
				break;
			case UrlLabelType.TYPE_HOME:
				result = LabelType.Home;
				break;
			case UrlLabelType.TYPE_HOMEPAGE:
				result = LabelType.HomePage;
				break;
			case UrlLabelType.TYPE_OTHER:
				result = LabelType.Other;
				break;
			case UrlLabelType.TYPE_PROFILE:
				result = LabelType.PROFILE;
				break;
			case UrlLabelType.TYPE_WORK:
				result = LabelType.Work;
				break;
			default:
				result = LabelType.Custom;
				break;
			}
			return result;
		}

		/// <summary>
		/// Inverse of WebsiteTypeToLabel. Home and Work are shared with the phone and email
		/// mappings, so they convert to TYPE_HOME and TYPE_WORK here.
		/// </summary>
		public static UrlLabelType LabelToWebsiteType(LabelType value)
		{
			UrlLabelType result = UrlLabelType.TYPE_HOMEPAGE;
			switch (value)
			{
			case LabelType.BLOG:
				result = UrlLabelType.TYPE_BLOG;
				break;
			case LabelType.FTP:
				result = UrlLabelType.TYPE_FTP;
				break;
			case LabelType.Home:
				result = UrlLabelType.TYPE_HOME;
				break;
			case LabelType.HomePage:
				result = UrlLabelType.TYPE_HOMEPAGE;
				break;
			case LabelType.Other:
				result = UrlLabelType.TYPE_OTHER;
				break;
			case LabelType.PROFILE:
				result = UrlLabelType.TYPE_PROFILE;
				break;
			case LabelType.Work:
				result = UrlLabelType.TYPE_WORK;
				break;
			default:
				result = UrlLabelType.TYPE_CUSTOM;
				break;
			}
			return result;
		}
	}
}
