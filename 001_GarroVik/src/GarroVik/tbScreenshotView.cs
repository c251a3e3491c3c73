/*
 * Empty view class registered with the Objective-C runtime under the name tbScreenshotView.
 */
using Foundation;

namespace GarroVik
{
    [Register("tbScreenshotView")]
    internal class tbScreenshotView
    {
        public tbScreenshotView()
        {
        }

        private void ReleaseDesignerOutlets()
        {
        }
    }
}
