using Foundation;

namespace GarroVik
{
    [Register("MenubarController")]
    partial class MenubarController
    {
    }
}
