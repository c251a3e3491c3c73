namespace GarroVik
{
    enum ExecuteResultEnum
    {
        /// <summary>
        /// Ok is 1 and None is 0, so zero does not mean success here.
        /// </summary>
        Unknow = -1, //未知错误，无法判断

        Ok = 1, //成功

        //=======正常结果 0-900
        None = 0 //空，已强制转成错误码
    }
}
