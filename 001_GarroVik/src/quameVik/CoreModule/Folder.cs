/*
 * Exposes the resource directory path of the app's main bundle.
 */
namespace quameVik.CoreModule
{
    using Foundation;

    public class Folder
    {
        public Folder()
        {
        }
        public static string ResourceFolder
        {
            get
            {
                return NSBundle.MainBundle.ResourcePath;
            }
        }
    }

}
