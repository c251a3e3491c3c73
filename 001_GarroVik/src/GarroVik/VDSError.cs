/*
 * Enumerates VDS status codes: Disconnected through Unknow take explicit values -6 to -1, None is
 * 0, and later members count up to StopVDS (11).
 */
using System;
using System.Net.Sockets;

namespace GarroVik
{
    public enum VDSError
    {
        Disconnected = -6,
        CantRecvImage = -5,
        WebsocketConnectFailed = -4,
        AuthTimeout = -3,
        Denied = -2,
        Unknow = -1,
        None,
        VersionNotSupport,
        StillAsk,
        CanNotConnect,
        Exception,
        ServiceStateNotCorrect,
        RecvImage,
        StartVDS,
        InitVDS,
        AskVDS,
        AuthVDS,
        StopVDS
    }
}
