namespace quameVik.Android
{
    /// <summary>
    /// What MyReset.GetOrSet does with a handle.
    /// </summary>
    public enum ResetType
    {
        Get,
        Set,
        Clear
    }
}
