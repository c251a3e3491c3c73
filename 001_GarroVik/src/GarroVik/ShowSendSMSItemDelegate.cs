namespace GarroVik
{
    /// <summary>
    /// 当界面中发送按钮被点击，其所在的ViewController会向父元素发送此时间
    /// </summary>
    public delegate void ShowSendSMSItemDelegate(string args);
}
