using Foundation;

namespace GarroVik
{
    [Register("Knockout")]
    partial class Knockout
    {
        void ReleaseDesignerOutlets()
        {
        }
    }
}
