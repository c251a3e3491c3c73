using AppKit;

namespace GarroVik
{
    /// <summary>
    /// 基础的窗体
    /// </summary>
    public interface ICWindow
    {
        /// <summary>
        /// 第一次加载界面和数据，目的用来减少窗口弹出的时间。此事件通过NSObject的dispatchAsync实现。一般具体实现要配合Cache数据，提供响应速度。
        /// DataSource的Cache和Display的Cache，共享同一份数据，使用原数据解析的CModelArray，界面和FincView区实现懒加载
        /// </summary>
        void InitControlTitles(ICWindowEventArgs e);

        /// <summary>
        /// 设置窗体完成后，界面size调整和绘制，此事件和InitControlTitles一样，将在主线程中被NSObject的dispatchAsync方法调用，并且不会马上刷新
        /// </summary>
        void Resize(ICWindowEventArgs e);

        /// <summary>
        /// 当这个窗体切换Url，如首页切换到收集，使用本方法
        /// </summary>
        void Reload(ICWindowEventArgs e);

        /// <summary>
        /// 当窗体即将关闭前响应
        /// </summary>
        void WhenClose(ICWindowEventArgs e);

        /// <summary>
        /// 当这个窗体切换到活跃状态时
        /// </summary>
        void Active(ICWindowEventArgs e);

        /// <summary>
        /// 当这个窗体切换到不活跃状态时
        /// </summary>
        void Deactivate(ICWindowEventArgs e);

        /// <summary>
        ///  When current window just initiat, and add to owner - WindowController
        /// </summary>
        /// <param name="e"></param>
        void Load(ICWindowEventArgs e);

        // 再调用AddOwner之前需要传入CurrentDevice
        void AddOwner(ICWindowEventArgs e);

        /// <summary>
        /// args is params, so calls can pass any number of values.
        /// </summary>
        void SendAction(string actionName, params object[] args);

        /// <summary>
        /// This must be set before AddOwner is called, as the comment above AddOwner requires.
        /// </summary>
        AirDevice CurrentDevice { get; set; }
        /// <summary>
        /// 自己的NSWindow窗体的Url
        /// </summary>
        string Url { get; set; }

        /// <summary>
        /// Read-only key that identifies the window.
        /// </summary>
        string Identify { get; }
        NSView View { get; }

        /// <summary>
        /// When true, the window shows the push-failed view.
        /// </summary>
        bool ShowPushFailedView { get; }

        /// <summary>
        /// The views are exposed so that owners can lay them out.
        /// </summary>
        NSWindow Window { get; }

        NSWindowController WindowController { get; }

        NSViewController ViewController { get; }
    }
}
