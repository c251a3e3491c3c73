/*
 * Instant-messaging protocol codes; PROTOCOL_CUSTOM is -1 and the rest span 0 to 8, declared out
 * of numeric order.
 */
namespace GarroVik
{// <summary>
 /// IM里面的res的对照表
 /// </summary>
    internal enum IMLabelType
    {
        PROTOCOL_AIM = 0,
        PROTOCOL_CUSTOM = -1,
        PROTOCOL_GOOGLE_TALK = 5,
        PROTOCOL_ICQ = 6,
        PROTOCOL_JABBER = 7,
        PROTOCOL_MSN = 1,
        PROTOCOL_NETMEETING = 8,
        PROTOCOL_QQ = 4,
        PROTOCOL_SKYPE = 3,
        PROTOCOL_YAHOO = 2,
    }
}
