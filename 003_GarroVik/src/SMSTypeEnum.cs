/*
 * Numbers SMS message boxes from 1, so default zero matches no member.
 */
namespace GarroVik
{
    public enum SMSTypeEnum
    {
        Inbox = 1,
        Sent = 2,
        Draft = 3,
        OutBox = 4,
        Failed = 5,
        Queued = 6,
        RiskControl = 7 //风控
    }
}
