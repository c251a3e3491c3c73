namespace GarroVik
{
    public enum ActionDataType
    {
        /// <summary>
        /// Counting starts at 1, so Install is 5.
        /// </summary>
        View = 1,      // page view
        Click,         // Button Click
        Download,      // Download Click
        Search,        // Search App
        Install        // App Install
    }
}
