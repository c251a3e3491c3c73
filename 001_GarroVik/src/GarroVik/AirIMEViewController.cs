using System;
using AppKit;
using Foundation;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// The remote-keyboard page of one phone (the "AirIMEView" nib), kept by AirIMEManager. Start
    /// begins the keyboard session by keeping the phone's pipe alive with its heartbeat; Stop ends
    /// it and closes the phone's keyboard.
    /// </summary>
    [Register("AirIMEViewController")]
    public class AirIMEViewController : NSViewController
    {
        public AirIMEViewController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public AirIMEViewController(NSCoder coder) : base(coder)
        {
        }

        public AirIMEViewController(AirDevice device) : base("AirIMEView", NSBundle.MainBundle)
        {
            Device = device;
        }

        public AirDevice Device { get; private set; }

        public new AirIMEView View
        {
            get { return (AirIMEView)base.View; }
        }

        public void Start()
        {
            Log.Information("AirIMEViewController.Start -> {0}", Device.Info);
            Device.PipeWebSocket.StartImeHeartBeat();
        }

        /// <summary>
        /// manualClose tells whether the user closed the keyboard, rather than the phone going away.
        /// </summary>
        public void Stop(bool manualClose)
        {
            Log.Information("AirIMEViewController.Stop -> {0}, manual: {1}", Device.Info, manualClose);
            Device.PipeWebSocket.CloseIme();
        }
    }
}
