namespace quameVik.CoreModule
{
    /// <summary>
    /// Which fields of ActionArgs carry the action: the mouse fields, the keyboard fields or the
    /// wheel.
    /// </summary>
    public enum EventAction
    {
        Mouse,
        Keyboard,
        Wheel
    }
}
