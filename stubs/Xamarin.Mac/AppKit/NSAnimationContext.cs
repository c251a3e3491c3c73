// Stand-in for Apple's frameworks (Xamarin.Mac): animation groups. Nothing animates here: changes
// made in a group take effect at once.
using System;
using Foundation;

namespace AppKit
{
	public partial class NSAnimationContext : NSObject
	{
		static readonly NSAnimationContext current = new NSAnimationContext ();

		public static NSAnimationContext CurrentContext { get { return current; } }

		public static void BeginGrouping () { }
		public static void EndGrouping () { }

		public virtual double Duration { get; set; }
		public virtual Action CompletionHandler { get; set; }
		public virtual CoreAnimation.CAMediaTimingFunction TimingFunction { get; set; }
	}
}
