namespace SeldeVia
{
    /// <summary>
    /// 程序运行种类，与程序启动代码对应
    /// </summary>
    public enum RunType : long
    {
        /*
         * Target/*.cs 入口中线程名字也与之对应
         */
        GarroVik = 151,

        /// <summary>
        /// Each value is one more than the one before, starting from GarroVik at 151.
        /// </summary>
        GarroVikMirror = 152,

        GarroVikBusiness = 153,

        GarroVikCast = 154,
    }
}
