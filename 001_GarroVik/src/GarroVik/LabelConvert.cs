/*
 * Translates contact label kinds between a shared general vocabulary (LabelType, plus IMType for
 * messaging protocols) and one enum per contact field: phone, email, event, instant messaging,
 * relation and URL. Each field has a pair of static methods, XToGeneral and GeneralToX. Each
 * method is a single switch with no shared state, so the methods can be called in any order. Named
 * values map one to one in both directions. Anything a switch does not name falls to its default
 * and becomes that field's custom value. As a result, passing a label from one field to another
 * through the general type can lose the specific meaning.
 */
namespace GarroVik
{
    /// <summary>
    /// A stateless holder for the conversion pairs. With no access modifier it is internal, so it
    /// is usable only within this assembly.
    /// </summary>
    class LabelConvert
    {
        /// <summary>
        /// Maps the 20 named phone labels onto their LabelType counterparts. TYPE_CUSTOM has no
        /// case of its own, and neither does a number cast to the enum that names no member; both
        /// return LabelType.Custom. For example, TYPE_FAX_WORK yields WorkFax, and GeneralToPhone
        /// turns WorkFax back into TYPE_FAX_WORK.
        /// </summary>
        public static LabelType PhoneToGeneral(PhoneLabelType aType)
        {
            // The Home seed is never returned, because every case and the default assign eRet.
            // Changing the seed alters nothing; the same holds for the seeds in the other methods.
            LabelType eRet = LabelType.Home;
            switch (aType)
            {
                case PhoneLabelType.TYPE_ASSISTANT:
                    eRet = LabelType.Assistant;
                    break;
                case PhoneLabelType.TYPE_CALLBACK:
                    eRet = LabelType.CALLBACK;
                    break;
                case PhoneLabelType.TYPE_CAR:
                    eRet = LabelType.CAR;
                    break;
                case PhoneLabelType.TYPE_COMPANY_MAIN:
                    eRet = LabelType.COMPANY_MAIN;
                    break;
                // Home fax, work fax and TYPE_OTHER_FAX map to three separate general values
                // (HomeFax, WorkFax, OTHER_FAX), so the three stay distinct in both directions.
                case PhoneLabelType.TYPE_FAX_HOME:
                    eRet = LabelType.HomeFax;
                    break;
                case PhoneLabelType.TYPE_FAX_WORK:
                    eRet = LabelType.WorkFax;
                    break;
                case PhoneLabelType.TYPE_HOME:
                    eRet = LabelType.Home;
                    break;
                case PhoneLabelType.TYPE_ISDN:
                    eRet = LabelType.ISDN;
                    break;
                // Main and COMPANY_MAIN are separate general values, so a company number does not
                // come back as a plain main number.
                case PhoneLabelType.TYPE_MAIN:
                    eRet = LabelType.Main;
                    break;
                case PhoneLabelType.TYPE_MMS:
                    eRet = LabelType.MMS;
                    break;
                case PhoneLabelType.TYPE_MOBILE:
                    eRet = LabelType.Mobile;
                    break;
                case PhoneLabelType.TYPE_OTHER:
                    eRet = LabelType.Other;
                    break;
                case PhoneLabelType.TYPE_OTHER_FAX:
                    eRet = LabelType.OTHER_FAX;
                    break;
                case PhoneLabelType.TYPE_PAGER:
                    eRet = LabelType.Pager;
                    break;
                case PhoneLabelType.TYPE_RADIO:
                    eRet = LabelType.RADIO;
                    break;
                case PhoneLabelType.TYPE_TELEX:
                    eRet = LabelType.TELEX;
                    break;
                case PhoneLabelType.TYPE_TTY_TDD:
                    eRet = LabelType.TTY_TDD;
                    break;
                case PhoneLabelType.TYPE_WORK:
                    eRet = LabelType.Work;
                    break;
                // WORK_MOBILE and WORK_PAGER have general values of their own, apart from Work,
                // Mobile and Pager, so they survive a round trip unchanged.
                case PhoneLabelType.TYPE_WORK_MOBILE:
                    eRet = LabelType.WORK_MOBILE;
                    break;
                case PhoneLabelType.TYPE_WORK_PAGER:
                    eRet = LabelType.WORK_PAGER;
                    break;
                // Catches TYPE_CUSTOM and every value without a case above. A phone label added to
                // PhoneLabelType reads as Custom until matching cases exist here and in
                // GeneralToPhone.
                default:
                    eRet = LabelType.Custom;
                    break;
            }
            return eRet;
        }

        /// <summary>
        /// Inverse of PhoneToGeneral over the same 20 pairs, so converting phone to general and
        /// back returns the starting value for each of them. General labels that belong only to
        /// other fields, such as Birthday, HomePage or Spouse, have no phone case and come back as
        /// TYPE_CUSTOM.
        /// </summary>
        public static PhoneLabelType GeneralToPhone(LabelType aType)
        {
            PhoneLabelType eRet = PhoneLabelType.TYPE_HOME;
            switch (aType)
            {
                case LabelType.Assistant:
                    eRet = PhoneLabelType.TYPE_ASSISTANT;
                    break;
                case LabelType.CALLBACK:
                    eRet = PhoneLabelType.TYPE_CALLBACK;
                    break;
                case LabelType.CAR:
                    eRet = PhoneLabelType.TYPE_CAR;
                    break;
                case LabelType.COMPANY_MAIN:
                    eRet = PhoneLabelType.TYPE_COMPANY_MAIN;
                    break;
                case LabelType.HomeFax:
                    eRet = PhoneLabelType.TYPE_FAX_HOME;
                    break;
                case LabelType.WorkFax:
                    eRet = PhoneLabelType.TYPE_FAX_WORK;
                    break;
                case LabelType.Home:
                    eRet = PhoneLabelType.TYPE_HOME;
                    break;
                case LabelType.ISDN:
                    eRet = PhoneLabelType.TYPE_ISDN;
                    break;
                case LabelType.Main:
                    eRet = PhoneLabelType.TYPE_MAIN;
                    break;
                case LabelType.MMS:
                    eRet = PhoneLabelType.TYPE_MMS;
                    break;
                case LabelType.Mobile:
                    eRet = PhoneLabelType.TYPE_MOBILE;
                    break;
                case LabelType.Other:
                    eRet = PhoneLabelType.TYPE_OTHER;
                    break;
                case LabelType.OTHER_FAX:
                    eRet = PhoneLabelType.TYPE_OTHER_FAX;
                    break;
                case LabelType.Pager:
                    eRet = PhoneLabelType.TYPE_PAGER;
                    break;
                case LabelType.RADIO:
                    eRet = PhoneLabelType.TYPE_RADIO;
                    break;
                case LabelType.TELEX:
                    eRet = PhoneLabelType.TYPE_TELEX;
                    break;
                case LabelType.TTY_TDD:
                    eRet = PhoneLabelType.TYPE_TTY_TDD;
                    break;
                case LabelType.Work:
                    eRet = PhoneLabelType.TYPE_WORK;
                    break;
                case LabelType.WORK_MOBILE:
                    eRet = PhoneLabelType.TYPE_WORK_MOBILE;
                    break;
                case LabelType.WORK_PAGER:
                    eRet = PhoneLabelType.TYPE_WORK_PAGER;
                    break;
                // Also receives LabelType.Custom itself, so a custom phone label stays custom
                // after PhoneToGeneral followed by this method.
                default:
                    eRet = PhoneLabelType.TYPE_CUSTOM;
                    break;
            }
            return eRet;
        }

        /// <summary>
        /// Email uses only the general Home, Mobile, Other and Work values, all of which
        /// GeneralToPhone also handles. For example, email TYPE_WORK becomes Work here, and
        /// GeneralToPhone turns that into phone TYPE_WORK.
        /// </summary>
        public static LabelType EmailToGeneral(EmailLabelType aType)
        {
            LabelType eRet = LabelType.Home;
            switch (aType)
            {
                case EmailLabelType.TYPE_HOME:
                    eRet = LabelType.Home;
                    break;
                case EmailLabelType.TYPE_MOBILE:
                    eRet = LabelType.Mobile;
                    break;
                case EmailLabelType.TYPE_OTHER:
                    eRet = LabelType.Other;
                    break;
                case EmailLabelType.TYPE_WORK:
                    eRet = LabelType.Work;
                    break;
                default:
                    eRet = LabelType.Custom;
                    break;
            }
            return eRet;
        }

        /// <summary>
        /// Only four general values have an email counterpart; everything else becomes TYPE_CUSTOM.
        /// For example, phone TYPE_PAGER becomes Pager through PhoneToGeneral, and this method then
        /// gives TYPE_CUSTOM, so the pager meaning is lost.
        /// </summary>
        public static EmailLabelType GeneralToEmail(LabelType aType)
        {
            EmailLabelType eRet = EmailLabelType.TYPE_HOME;
            switch (aType)
            {
                case LabelType.Home:
                    eRet = EmailLabelType.TYPE_HOME;
                    break;
                case LabelType.Mobile:
                    eRet = EmailLabelType.TYPE_MOBILE;
                    break;
                case LabelType.Other:
                    eRet = EmailLabelType.TYPE_OTHER;
                    break;
                case LabelType.Work:
                    eRet = EmailLabelType.TYPE_WORK;
                    break;
                default:
                    eRet = EmailLabelType.TYPE_CUSTOM;
                    break;
            }
            return eRet;
        }

        /// <summary>
        /// Event labels map to Anniversary, Birthday and Other. Every other value, including the
        /// event enum's custom member, becomes Custom.
        /// </summary>
        public static LabelType EventToGeneral(EventLabelType aType)
        {
            LabelType eRet = LabelType.Anniversary;
            switch (aType)
            {
                case EventLabelType.TYPE_ANNIVERSARY:
                    eRet = LabelType.Anniversary;
                    break;
                case EventLabelType.TYPE_BIRTHDAY:
                    eRet = LabelType.Birthday;
                    break;
                case EventLabelType.TYPE_OTHER:
                    eRet = LabelType.Other;
                    break;
                default:
                    eRet = LabelType.Custom;
                    break;
            }
            return eRet;
        }

        /// <summary>
        /// Round-trips the three named event labels. Other is shared with the phone, email,
        /// relation and URL mappings, so a URL TYPE_OTHER converted through LabelType arrives here
        /// as event TYPE_OTHER rather than TYPE_CUSTOM.
        /// </summary>
        public static EventLabelType GeneralToEvent(LabelType aType)
        {
            EventLabelType eRet = EventLabelType.TYPE_ANNIVERSARY;
            switch (aType)
            {
                case LabelType.Anniversary:
                    eRet = EventLabelType.TYPE_ANNIVERSARY;
                    break;
                case LabelType.Birthday:
                    eRet = EventLabelType.TYPE_BIRTHDAY;
                    break;
                case LabelType.Other:
                    eRet = EventLabelType.TYPE_OTHER;
                    break;
                // Birthday-like meanings from other fields do not exist. Any general value outside
                // these three, such as Home or Work, becomes TYPE_CUSTOM.
                default:
                    eRet = EventLabelType.TYPE_CUSTOM;
                    break;
            }
            return eRet;
        }

        /// <summary>
        /// Protocols convert to the separate IMType enum rather than LabelType, so the IM pair
        /// cannot be mixed with the label methods above. Nine protocols map by name, and anything
        /// else becomes IMType.Custom.
        /// </summary>
        public static IMType IMToGeneral(IMLabelType aType)
        {
            IMType eRet = IMType.AIM;
            switch (aType)
            {
                case IMLabelType.PROTOCOL_AIM:
                    eRet = IMType.AIM;
                    break;
                case IMLabelType.PROTOCOL_GOOGLE_TALK:
                    eRet = IMType.GoogleTalk;
                    break;
                case IMLabelType.PROTOCOL_ICQ:
                    eRet = IMType.ICQ;
                    break;
                case IMLabelType.PROTOCOL_JABBER:
                    eRet = IMType.Jabber;
                    break;
                case IMLabelType.PROTOCOL_MSN:
                    eRet = IMType.MSN;
                    break;
                case IMLabelType.PROTOCOL_NETMEETING:
                    eRet = IMType.NetMeeting;
                    break;
                case IMLabelType.PROTOCOL_QQ:
                    eRet = IMType.QQ;
                    break;
                case IMLabelType.PROTOCOL_SKYPE:
                    eRet = IMType.Skype;
                    break;
                case IMLabelType.PROTOCOL_YAHOO:
                    eRet = IMType.Yahoo;
                    break;
                default:
                    eRet = IMType.Custom;
                    break;
            }
            return eRet;
        }
        
        /// <summary>
        /// Inverse of IMToGeneral over the same nine protocols. IMType.Custom, and any value
        /// without a case, gives PROTOCOL_CUSTOM.
        /// </summary>
        public static IMLabelType GeneralToIM(IMType aType)
        {
            IMLabelType eRet = IMLabelType.PROTOCOL_AIM;
            switch (aType)
            {
                case IMType.AIM:
                    eRet = IMLabelType.PROTOCOL_AIM;
                    break;
                case IMType.GoogleTalk:
                    eRet = IMLabelType.PROTOCOL_GOOGLE_TALK;
                    break;
                case IMType.ICQ:
                    eRet = IMLabelType.PROTOCOL_ICQ;
                    break;
                case IMType.Jabber:
                    eRet = IMLabelType.PROTOCOL_JABBER;
                    break;
                case IMType.MSN:
                    eRet = IMLabelType.PROTOCOL_MSN;
                    break;
                case IMType.NetMeeting:
                    eRet = IMLabelType.PROTOCOL_NETMEETING;
                    break;
                case IMType.QQ:
                    eRet = IMLabelType.PROTOCOL_QQ;
                    break;
                case IMType.Skype:
                    eRet = IMLabelType.PROTOCOL_SKYPE;
                    break;
                case IMType.Yahoo:
                    eRet = IMLabelType.PROTOCOL_YAHOO;
                    break;
                default:
                    eRet = IMLabelType.PROTOCOL_CUSTOM;
                    break;
            }
            return eRet;
        }

        /// <summary>
        /// Maps 14 relation labels. Assistant is the same general value that PhoneToGeneral
        /// produces for phone TYPE_ASSISTANT, so GeneralToPhone applied to a converted relation
        /// assistant yields phone TYPE_ASSISTANT.
        /// </summary>
        public static LabelType RelationToGeneral(RelationLabelType aType)
        {
            LabelType eRet = LabelType.Parent;
            switch (aType)
            {
                case RelationLabelType.TYPE_ASSISTANT:
                    eRet = LabelType.Assistant;
                    break;
                case RelationLabelType.TYPE_BROTHER:
                    eRet = LabelType.Brother;
                    break;
                case RelationLabelType.TYPE_CHILD:
                    eRet = LabelType.Child;
                    break;
                // DOMESTIC_PARTNER and Partner are separate general values, so the two relations
                // stay distinct in both directions.
                case RelationLabelType.TYPE_DOMESTIC_PARTNER:
                    eRet = LabelType.DOMESTIC_PARTNER;
                    break;
                case RelationLabelType.TYPE_FATHER:
                    eRet = LabelType.Father;
                    break;
                case RelationLabelType.TYPE_FRIEND:
                    eRet = LabelType.Friend;
                    break;
                case RelationLabelType.TYPE_MANAGER:
                    eRet = LabelType.Manager;
                    break;
                case RelationLabelType.TYPE_MOTHER:
                    eRet = LabelType.Mother;
                    break;
                case RelationLabelType.TYPE_PARENT:
                    eRet = LabelType.Parent;
                    break;
                case RelationLabelType.TYPE_PARTNER:
                    eRet = LabelType.Partner;
                    break;
                case RelationLabelType.TYPE_REFERRED_BY:
                    eRet = LabelType.REFERRED_BY;
                    break;
                case RelationLabelType.TYPE_RELATIVE:
                    eRet = LabelType.RELATIVE;
                    break;
                case RelationLabelType.TYPE_SISTER:
                    eRet = LabelType.Sister;
                    break;
                case RelationLabelType.TYPE_SPOUSE:
                    eRet = LabelType.Spouse;
                    break;
                default:
                    eRet = LabelType.Custom;
                    break;
            }
            return eRet;
        }

        /// <summary>
        /// Reverses RelationToGeneral for the same 14 values. Roles such as Father or Manager exist
        /// only in this pair. A general value coming from another field, such as Mobile or
        /// HomePage, falls to TYPE_CUSTOM.
        /// </summary>
        public static RelationLabelType GeneralToRelation(LabelType aType)
        {
            RelationLabelType eRet = RelationLabelType.TYPE_PARENT;
            switch (aType)
            {
                case LabelType.Assistant:
                    eRet = RelationLabelType.TYPE_ASSISTANT;
                    break;
                case LabelType.Brother:
                    eRet = RelationLabelType.TYPE_BROTHER;
                    break;
                case LabelType.Child:
                    eRet = RelationLabelType.TYPE_CHILD;
                    break;
                case LabelType.DOMESTIC_PARTNER:
                    eRet = RelationLabelType.TYPE_DOMESTIC_PARTNER;
                    break;
                case LabelType.Father:
                    eRet = RelationLabelType.TYPE_FATHER;
                    break;
                case LabelType.Friend:
                    eRet = RelationLabelType.TYPE_FRIEND;
                    break;
                case LabelType.Manager:
                    eRet = RelationLabelType.TYPE_MANAGER;
                    break;
                case LabelType.Mother:
                    eRet = RelationLabelType.TYPE_MOTHER;
                    break;
                case LabelType.Parent:
                    eRet = RelationLabelType.TYPE_PARENT;
                    break;
                case LabelType.Partner:
                    eRet = RelationLabelType.TYPE_PARTNER;
                    break;
                case LabelType.REFERRED_BY:
                    eRet = RelationLabelType.TYPE_REFERRED_BY;
                    break;
                case LabelType.RELATIVE:
                    eRet = RelationLabelType.TYPE_RELATIVE;
                    break;
                case LabelType.Sister:
                    eRet = RelationLabelType.TYPE_SISTER;
                    break;
                case LabelType.Spouse:
                    eRet = RelationLabelType.TYPE_SPOUSE;
                    break;
                default:
                    eRet = RelationLabelType.TYPE_CUSTOM;
                    break;
            }
            return eRet;
        }

        /// <summary>
        /// Maps seven named URL labels, and the rest become Custom. TYPE_HOME and TYPE_HOMEPAGE are
        /// kept apart as Home and HomePage.
        /// </summary>
        public static LabelType UrlToGeneral(UrlLabelType aType)
        {
            LabelType eRet = LabelType.HomePage;
            switch (aType)
            {
                case UrlLabelType.TYPE_BLOG:
                    eRet = LabelType.BLOG;
                    break;
                case UrlLabelType.TYPE_FTP:
                    eRet = LabelType.FTP;
                    break;
                // Home here is the same general value the phone and email home labels use, so
                // GeneralToPhone turns a URL home label into phone TYPE_HOME.
                case UrlLabelType.TYPE_HOME:
                    eRet = LabelType.Home;
                    break;
                case UrlLabelType.TYPE_HOMEPAGE:
                    eRet = LabelType.HomePage;
                    break;
                case UrlLabelType.TYPE_OTHER:
                    eRet = LabelType.Other;
                    break;
                case UrlLabelType.TYPE_PROFILE:
                    eRet = LabelType.PROFILE;
                    break;
                case UrlLabelType.TYPE_WORK:
                    eRet = LabelType.Work;
                    break;
                default:
                    eRet = LabelType.Custom;
                    break;
            }
            return eRet;
        }

        /// <summary>
        /// Inverse of UrlToGeneral over the same seven values. BLOG, FTP, HomePage and PROFILE have
        /// no case in the phone, email, event or relation reverse methods, so sending them to any
        /// of those yields that field's custom value.
        /// </summary>
        public static UrlLabelType GeneralToUrl(LabelType aType)
        {
            UrlLabelType eRet = UrlLabelType.TYPE_HOMEPAGE;
            switch (aType)
            {
                case LabelType.BLOG:
                    eRet = UrlLabelType.TYPE_BLOG;
                    break;
                case LabelType.FTP:
                    eRet = UrlLabelType.TYPE_FTP;
                    break;
                case LabelType.Home:
                    eRet = UrlLabelType.TYPE_HOME;
                    break;
                case LabelType.HomePage:
                    eRet = UrlLabelType.TYPE_HOMEPAGE;
                    break;
                case LabelType.Other:
                    eRet = UrlLabelType.TYPE_OTHER;
                    break;
                case LabelType.PROFILE:
                    eRet = UrlLabelType.TYPE_PROFILE;
                    break;
                case LabelType.Work:
                    eRet = UrlLabelType.TYPE_WORK;
                    break;
                default:
                    eRet = UrlLabelType.TYPE_CUSTOM;
                    break;
            }
            return eRet;
        }

    }
}
