using Foundation;

namespace GarroVik
{
    [Register("AirIMEViewController")]
    partial class AirIMEViewController
    {
        void ReleaseDesignerOutlets()
        {
        }
    }
}
