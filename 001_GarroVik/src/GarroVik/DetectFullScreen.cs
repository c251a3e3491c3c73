using Foundation;
using System;
using System.Linq;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	[Register ("DetectFullScreen")]
	public class DetectFullScreen : tbNSWindow
	{
		#region Constructors

		// Called when loaded from storyboard
		public DetectFullScreen ()
		{
			Initialize ();
		}

		// Called when loaded from designer
		public DetectFullScreen (IntPtr handle) : base (handle)
		{
			Initialize ();
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public DetectFullScreen (NSCoder coder) : base (coder)
		{
			Initialize ();
		}

		// Shared initialization code
		void Initialize ()
		{
			// Zero-size frame so the helper window covers no screen area.
			SetFrame (CGRect.Empty, false);
		}
		#endregion

		public override nfloat AlphaValue => 0;

		public override bool CanBecomeKeyWindow => false;

		public override bool IgnoresMouseEvents => true;

		/// <summary>
		/// Highest level so the window stays above other windows on any space.
		/// </summary>
		public override NSWindowLevel Level => NSWindowLevel.ScreenSaver;

		public override NSWindowCollectionBehavior CollectionBehavior => NSWindowCollectionBehavior.CanJoinAllSpaces;

		void updateFullScreenStatus()
        {
			// The window joins every space but a full-screen app's, which takes only auxiliary
			// windows, so not being on the active space is taken to mean a full-screen app owns it.
			var spaceIsFullScreen = !IsOnActiveSpace;

			// Skips the write when the stored value already matches.
			if (spaceIsFullScreen == AirConfig.Share.IsOnFullScreenAppSpace)
				return;

			AirConfig.Share.IsOnFullScreenAppSpace = spaceIsFullScreen;
        }

		void showNotification( string msg )
        {
			NSUserNotification notification = new NSUserNotification();
			notification.Title = "Full Screen";
			notification.InformativeText = msg;
			notification.SoundName = string.Empty;

			NSUserNotificationCenter.DefaultUserNotificationCenter.DeliverNotification(notification);
        }

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			// Starts from not-full-screen until the first check after launch.
			AirConfig.Share.IsOnFullScreenAppSpace = false;

			// IsOnActiveSpace is only checked once launching has finished.
			NSNotificationCenter.DefaultCenter.AddObserver(NSApplication.DidFinishLaunchingNotification, notify =>
			{
				updateFullScreenStatus();
			});

			// Space changes come from the workspace notification center, not the default center.
			NSWorkspace.SharedWorkspace.NotificationCenter.AddObserver(NSWorkspace.ActiveSpaceDidChangeNotification, notify =>
			{
				updateFullScreenStatus();
			});
		}
	}
}
