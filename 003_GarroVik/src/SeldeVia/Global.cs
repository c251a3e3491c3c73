namespace SeldeVia
{
    /// <summary>
    /// 全局开关
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// 推流是否走 TCP，"true" 或 "false"
        /// </summary>
        public static string StreamingUseTcp = "false";
    }
}
