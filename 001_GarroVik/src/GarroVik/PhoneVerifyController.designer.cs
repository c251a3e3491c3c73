using Foundation;

namespace GarroVik
{
    [Register("PhoneVerifyController")]
    partial class PhoneVerifyController
    {
        void ReleaseDesignerOutlets()
        {
        }
    }
}
