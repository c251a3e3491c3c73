namespace quameVik.CoreModule
{
    /// <summary>
    /// The keyboard input type of an action: a key pressed or released.
    /// </summary>
    public enum EventKeyboard
    {
        KeyDown,
        KeyUp
    }
}
