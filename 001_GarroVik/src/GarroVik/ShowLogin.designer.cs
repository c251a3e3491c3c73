using Foundation;

namespace GarroVik
{
    [Register("ShowLogin")]
    partial class ShowLogin
    {
        void ReleaseDesignerOutlets()
        {
        }
    }
}
