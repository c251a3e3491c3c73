using AppKit;

namespace GarroVik
{
    /// <summary>
    /// 自定义行高的回调函数
    /// </summary>
    public delegate int GetRowHeightHandler(NSTableView tableView, int row);
}
