namespace GarroVik
{
    /// <summary>
    /// 菜单中可直接弹出的窗口的基类
    /// </summary>
    public interface IBusinessItemView
    {
        /// <summary>
        /// 当这个视图被换到前端活跃
        /// </summary>
        void Active(ICWindowEventArgs e);

        /// <summary>
        /// 当这个视图切换走，不出现在前端活跃
        /// </summary>
        void Deactivate(ICWindowEventArgs e);
    }
}
