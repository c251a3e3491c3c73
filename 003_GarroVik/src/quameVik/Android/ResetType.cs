namespace quameVik.Android
{
    /// <summary>
    /// What MyReset.GetOrSet does with the wait handle of a key: drop every handle of a group,
    /// take the handle to wait on, or signal it.
    /// </summary>
    public enum ResetType
    {
        Clear,
        Get,
        Set
    }
}
