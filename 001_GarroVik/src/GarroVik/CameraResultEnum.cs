namespace GarroVik
{
    /// <summary>
    /// Unknow is -1 and None is 0. Values from 5 onward are failures, Ok is 1, and Connecting and
    /// RecvImage are progress states.
    /// </summary>
    public enum CameraResultEnum
    {
        Unknow = -1, ///未知

        None = 0, ///起始

        Ok = 1, ///成功

        Connecting = 2, ///正在连接

        StopCamera = 3, ///停止

        RecvImage = 4, ///接收图像

        CameraFail = 5, ///摄像头错误

        CameraDestroyed = 6, ///摄像头已经被销毁

        UnPermission = 7, ///摄像头权限未授权

        WebsocketConnectFailed = 8, ///Websocket连接失败

        CantRecvImage = 9, ///claused by 不能正常接收极速摄像流

        NoRemoteAccess = 10, //摄像机无远程获取权限

        UseByOtherClient = 11 //被其它客户端占用了
    }
}
