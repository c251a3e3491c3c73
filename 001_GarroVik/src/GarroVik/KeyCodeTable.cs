namespace GarroVik
{
    /// <summary>
    /// Key codes (NSEvent.KeyCode) that text fields check.
    /// </summary>
    public enum KeyCodeTable : ushort
    {
        Space = 49
    }
}
