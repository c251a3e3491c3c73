namespace GarroVik
{
    /// <summary>
    /// The key codes (NSEvent.KeyCode) of the keys that the mirror window sends to the phone as
    /// function keys.
    /// </summary>
    public enum KeyCodeType
    {
        EnterReturn = 36,
        Delete = 51,
        Escape = 53,
        EnterEnter = 76,
        BeginOfLine = 115,
        ForwardDelete = 117,
        EndOfLine = 119,
        Left = 123,
        Right = 124,
        Down = 125,
        Up = 126
    }
}
