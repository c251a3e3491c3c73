/*
 * Enumerations and the record type used by the action collector. The enums are written out as
 * their integer values, so member order fixes each code.
 */
namespace GarroVik
{
    #region 动作采集所需枚举

    /// <summary>
    /// Numbering starts at MessageCenter = 0 and rises by one per member, so Remote is 20 and
    /// FileTransfer is 31. Inserting a member shifts every later code.
    /// </summary>
    public enum AirModelKey
    {
        UNKNOWN = -1,
        //消息中心侧边栏按钮
        MessageCenter = 0,
        ChatOne,
        ChatGroup,
        Web,
        File_Explorer,
        APPS,
        SCREEN_MIRRORING,
        CAMERA,
        Music,
        System_Profile,
        NotificationPanel,
        General_Info,
        StorageInfo,
        NetWork,
        Performance,
        Battery,
        Sensor,
        APK_Setting,
        Share_Value_Add,
        Logs,
        Remote,

        //消息中心右上角
        FindFriends,
        Friend_Information,
        Add_Friend,
        Friend_Requests,
        NewGroup,
        Search,

        Upgrade,
        SMS,

        //支付
        Purchase,
        CheckBill,

        //传输助手
        FileTransfer
    }

    public enum ActionDataType
    {
        UnKnow = -1,
        Click,
        SendMessage,
        ReceiveMessage,
        ModelSize,
        Speed
    }

    /// <summary>
    /// Written into "succeed" as None 0, Success 1 and Failed 2.
    /// </summary>
    public enum FunctionSucceed
    {
        None=0,
        Success,
        Failed
    }

    /// <summary>
    /// Plain field bag; every field is a string, so GetJsonObject can copy each one unchanged into
    /// JSON.
    /// </summary>
    public class AirOperateActionInfo
    {
        public string fromtype;              //0是pc 1是android 2是ios
        public string deviceid;              //设备唯一标识
        public string sourceModel;          // 模块来源
        public string model;                 //当前模块

        public string dataType;             //操作类型 点击 发送消息 接收消息
        public string operateTime;          //操作时间
        public string SerialNumber;             //使用当前的账号或者设备码
        public string modelIndex;           //当前模块的索引值 如 一组数据的索引等
        public string businessId;            //业务属性
        public string userId;                //终端属性
        public string searchKey;            //搜索关键字,用于搜索统计

        public string succeed;      //当功能型操作的时候,记录是否成功
        public string errormessage; //错误信息

        public string pcDeviceId;

        public string version;      //当前设备的相应的版本信息 eg:ios v1.6.0 android v1.9.0

        public string value;

    }
    #endregion
}
