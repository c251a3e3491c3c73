using Foundation;

namespace GarroVik
{
    [Register("SNSGuidController")]
    partial class SNSGuidController
    {
        void ReleaseDesignerOutlets()
        {
        }
    }
}
