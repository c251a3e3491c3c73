/*
 * Messaging service kinds with implicit values, AIM at 0 through Custom at 11; reordering the
 * members changes their values.
 */
namespace GarroVik
{// <summary>
 /// IM的类型
 /// </summary>
    public enum IMType
    {
        AIM,
        GoogleTalk,
        Yahoo,
        MSN,
        ICQ,
        Jabber,
        Skype,
        QQ,
        Facebook,
        GaduGadu,
        NetMeeting,
        Custom
    }
}
