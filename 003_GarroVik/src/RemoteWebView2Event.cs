namespace GarroVik
{
    /// <summary>
    /// Declares an empty public class that has no fields or methods.
    /// </summary>
    public class RemoteWebView2Event
    {
    }
}
