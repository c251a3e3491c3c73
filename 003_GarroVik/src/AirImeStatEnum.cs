namespace GarroVik
{
    /// <summary>
    /// These stat codes form a block counting down from -200000, with switch at -20000x and USB and
    /// manual from -200010; keep new codes inside it.
    /// </summary>
    public enum AirImeStatEnum
    {
        /// <summary>
        /// 开始使用软键盘
        /// 加入了我们直接给手机发送 ctrl+space 组合键的功能,用来切换系统键盘，不用每次都得进入手机“设置-语言和输入方式”
        /// 上报参数为推送给手机端的ext参数,同AirStatKeys.IMEParamSwitch
        /// </summary>
        AirIMEAutoSwitch = -200000,
        /// <summary>
        /// 切换成功
        /// 上报参数为推送给手机端的ext参数,同AirStatKeys.IMEParamSwitch
        /// </summary>
        AirIMEAutoSwitchSuccess = -200001,
        /// <summary>
        /// 切换失败
        /// 上报参数为推送给手机端的ext参数,同AirStatKeys.IMEParamSwitch
        /// </summary>
        AirIMEAutoSwitchFailure = -200002,
        /// <summary>
        ///  开始使用USB模式
        /// </summary>
        AirIMEUsb = -200010,
        /// <summary>
        /// getInfo失败
        /// 上报参数为推送给手机端的ext参数,同AirStatKeys.IMEParamUSB
        /// </summary>
        AirIMEUsbGetInfoFailure = -200011,
        /// <summary>
        /// getInfo成功
        /// 上报参数为推送给手机端的ext参数,同AirStatKeys.IMEParamUSB
        /// </summary>
        AirIMEUsbGetInfoSuccess = -200012,
        /// <summary>
        /// USB模式用户成功连接软键盘
        /// 上报参数为推送给手机端的ext参数,同AirStatKeys.IMEParamUSB
        /// </summary>
        AirIMEUsbSuccess = -200013,
        /// <summary>
        /// 开始使用Manual模式
        /// </summary>
        AirIMEManual = -200014,
        /// <summary>
        /// Manual切换成功
        /// 上报参数为推送给手机端的ext参数,同AirStatKeys.IMEParamManual
        /// </summary>
        AirIMEManualSuccess = -200015,
        /// <summary>
        /// Manual切换失败
        /// 上报参数为推送给手机端的ext参数,同AirStatKeys.IMEParamManual
        /// </summary>
        AirIMEManualFailure = -200016
    }
}
