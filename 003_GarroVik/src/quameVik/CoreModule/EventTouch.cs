namespace quameVik.CoreModule
{
    /// <summary>
    /// The mouse action of an ActionPara / ActionArgs: move, press or release.
    /// </summary>
    public enum EventTouch
    {
        TouchMove,
        TouchDown,
        TouchUp
    }
}
