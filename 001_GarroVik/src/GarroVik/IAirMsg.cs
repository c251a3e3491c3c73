using System;

namespace GarroVik
{
    public interface IAirMsg
    {
        /// <summary>
        /// PID and PIDSrc identify the receiver and the sender.
        /// </summary>
        String PID { get; set; }
        // 发送者
        String PIDSrc { get; set; }
        String From { get; set; }
        AirDevice Device { get; set; }
        // 0 1 2 3 - message type 
        // 4 5 6 7 - file transfer type
        // 8 9 - system error
        String PType { get; set; }

        string Identifier { get; set; }

    }
}
