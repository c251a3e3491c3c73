using Foundation;

namespace GarroVik
{
    [Register("BindDeviceController")]
    partial class BindDeviceController
    {
        void ReleaseDesignerOutlets()
        {
        }
    }
}
