using Foundation;

namespace GarroVik
{
    [Register("EmojiViewController")]
    partial class EmojiViewController
    {
        void ReleaseDesignerOutlets()
        {
        }
    }
}
