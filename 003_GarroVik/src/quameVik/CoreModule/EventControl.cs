namespace quameVik.CoreModule
{
    /// <summary>
    /// The input device a mouse action of ActionArgs comes from.
    /// </summary>
    public enum EventControl
    {
        Mouse,
        Touch
    }
}
