namespace quameVik.CoreModule
{
    /// <summary>
    /// The mouse button of an action; none while the cursor only hovers.
    /// </summary>
    public enum EventButton
    {
        ButtonNone,
        ButtonLeft,
        ButtonRight
    }
}
