using AppKit;

namespace GarroVik
{
    /// <summary>
    /// 功能和IForWindow类似，是弹出窗口的基类
    /// </summary>
    public interface IAlertWindow
    {
        /// <summary>
        /// The window that the alert is attached to.
        /// </summary>
        NSWindow DocWindow { get; set; }
        /// <summary>
        /// When true, the alert is shown modally.
        /// </summary>
        bool RunModal { get; }

        /// <summary>
        /// 信息校验扩展
        /// </summary>
        bool ConfirmShow();

        /// <summary>
        ///显示后的 UI 事件
        /// </summary>
        void OnShow();
    }
}
