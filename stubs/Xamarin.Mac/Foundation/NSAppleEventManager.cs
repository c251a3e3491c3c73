// Stand-in for Apple's frameworks (Xamarin.Mac): Apple events. No Apple event reaches a program
// here, so a handler is only kept.
using ObjCRuntime;

namespace Foundation
{
	public enum AEEventClass : uint
	{
		Internet = 0x4755524c, // 'GURL'
	}

	public enum AEEventID : uint
	{
		GetUrl = 0x4755524c, // 'GURL'
	}

	public partial class NSAppleEventManager : NSObject
	{
		static readonly NSAppleEventManager shared = new NSAppleEventManager ();

		public static NSAppleEventManager SharedAppleEventManager { get { return shared; } }

		public void SetEventHandler (NSObject handler, Selector handleEventSelector, AEEventClass eventClass, AEEventID eventID) { }
	}
}
