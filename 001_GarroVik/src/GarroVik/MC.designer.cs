namespace GarroVik
{
	using System.Linq;
	using Foundation;
	using ObjCRuntime;

	[Register ("MC")]
	public class MC : tbNSWindow
	{
		#region Constructors

		public MC ()
		{
			Initialize ();
		}

		// Called when created from unmanaged code
		public MC (System.IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public MC (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
		}

		#endregion

        public override void ToggleFullScreen(NSObject sender)
        {
            base.ToggleFullScreen(sender);
        }
		

		void ReleaseDesignerOutlets ()
		{
		}
	}
}
