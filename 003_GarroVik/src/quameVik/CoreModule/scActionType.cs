namespace quameVik.CoreModule
{
    /// <summary>
    /// The action an ActionPara performs: a mouse action, a keyboard input or a wheel turn.
    /// </summary>
    public enum scActionType
    {
        Mouse,
        Keyboard,
        Wheel
    }
}
