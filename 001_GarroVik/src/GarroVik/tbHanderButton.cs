using System;

using Foundation;
using AppKit;

namespace GarroVik
{
    /// <summary>
    /// Button that carries an integer ActionCode and an object, so one handler can serve many
    /// buttons.
    /// </summary>
    [Register("tbHanderButton")]
    public class tbHanderButton : NSButton
    {
        public int ActionCode { get; set; }

        public object TagObject { get; set; }

        public tbHanderButton(IntPtr handle) : base(handle)
        {
        }

        public tbHanderButton()
        {
        }
    }
}
