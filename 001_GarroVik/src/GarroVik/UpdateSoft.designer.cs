using Foundation;

namespace GarroVik
{
    [Register("UpdateSoft")]
    partial class UpdateSoft
    {
        void ReleaseDesignerOutlets()
        {
        }
    }
}
