namespace GarroVik
{
    /// <summary>
    /// 场景包含，账户踢出，本地关闭，远程关闭
    /// 1. Account-踢出，本地THIS账户A被登出，本地请求刷新Refresh_Token获得Response状态码
    /// 2. Remote-远程踢出，账户A被其它账户甲将A踢出，WebSocket收到MQTT的Log-out通知，获得此Type
    /// 3. local-本地主动退出的场景，常规情况，以及【本地服务未正常启动】
    /// 4. Remote-远程账户退出，当远方账户B退出，如果此远方账户A与我账户存在好友或局域网关系，则收到账户退出的Log-out通知
    /// </summary>
    public enum KnockoutTypeEnum
    {
        /// <summary>
        /// 正常情况
        /// </summary>
        Normal = 0,

        /// <summary>
        /// 密码修改
        /// </summary>
        ChangedPwd = 1,

        /// <summary>
        /// 被解绑
        /// </summary>
        UnBind = 2,

        /// <summary>
        /// 刷新Token失败
        /// </summary>
        RefreshTokenFail = 3,

        /// <summary>
        /// 违规账户
        /// </summary>
        ViolationsAccount = 4,

        /// <summary>
        /// 删除账户
        /// </summary>
        DeleteAccount = 5,
        KickOut = Normal
    }
}
