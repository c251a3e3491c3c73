using Foundation;

namespace GarroVik
{
    [Register("MainWindowController")]
    partial class MainWindowController
    {
        void ReleaseDesignerOutlets()
        {
        }
    }
}
