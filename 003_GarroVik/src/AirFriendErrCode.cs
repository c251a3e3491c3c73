namespace GarroVik
{
    // 外部好友相关类的状态代码
    public enum AirFriendErrCode
    {
        /// <summary>
        /// Exists follows NotGarroVikUser, so it is 101.
        /// </summary>
        Unknow,
        Success,
        NotGarroVikUser = 100,
        Exists
    }
}
