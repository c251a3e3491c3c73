/*
 * Message status codes, numbered from 1 (Inbox) through 6 (Queued).
 */
namespace GarroVik
{
    public enum SMSSendRecieveStatus
    {
        Inbox = 1,
        Sent = 2,
        Draft = 3,
        OutBox = 4,
        Failed = 5,
        Queued = 6
    }
}
