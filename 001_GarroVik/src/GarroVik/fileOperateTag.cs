namespace GarroVik
{
    /// <summary>
    /// The tags of the file manager's menu items; None for those that need none.
    /// </summary>
    public enum fileOperateTag
    {
        None = 0,
        Rename,
        Cut,
        Copy,
        Paste
    }
}
