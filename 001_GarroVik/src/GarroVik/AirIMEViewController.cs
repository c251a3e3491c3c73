using System;
using AppKit;
using Foundation;

namespace GarroVik
{
    /// <summary>
    /// The remote-keyboard page of a linked phone, shown in the mirroring head's content view.
    /// AirIMEManager keeps one for each phone; while it exists the phone's pipe may keep the
    /// keyboard heartbeat.
    /// </summary>
    public partial class AirIMEViewController : NSViewController
    {
        #region Constructors

        public AirIMEViewController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public AirIMEViewController(NSCoder coder) : base(coder)
        {
        }

        public AirIMEViewController(AirDevice dev) : base("AirIMEView", NSBundle.MainBundle)
        {
            Device = dev;
        }

        #endregion

        public AirDevice Device { get; private set; }

        //strongly typed view accessor
        public new AirIMEView View
        {
            get
            {
                return (AirIMEView)base.View;
            }
        }

        /// <summary>
        /// Starts the keyboard session: the phone's pipe sends the keyboard heartbeat.
        /// </summary>
        public void Start()
        {
            Device.PipeWebSocket.StartImeHeartBeat();
        }

        /// <summary>
        /// A close by the user ends the keyboard on the phone; otherwise only the heartbeat stops.
        /// </summary>
        public void Stop(bool manualClose)
        {
            if (manualClose)
            {
                Device.PipeWebSocket.CloseIme();
            }
            else
            {
                Device.PipeWebSocket.CloseImeHeartBeat();
            }
        }
    }
}
