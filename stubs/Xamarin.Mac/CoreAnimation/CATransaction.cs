// Stand-in for Apple's frameworks (Xamarin.Mac): CoreAnimation's transactions and timing functions. Nothing is animated: changes take effect at once, and a transaction's completion block runs on the main loop when it is committed.
using System;
using System.Collections.Generic;
using Foundation;

namespace CoreAnimation
{
	public partial class CAMediaTimingFunction : NSObject
	{
		public static readonly NSString EaseInEaseOut = new NSString ("easeInEaseOut");

		CAMediaTimingFunction (NSString name) { Name = name; }

		public NSString Name { get; private set; }

		public static CAMediaTimingFunction FromName (NSString name) { return new CAMediaTimingFunction (name); }
	}

	public partial class CATransaction
	{
		class Frame
		{
			public double AnimationDuration = 0.25;
			public CAMediaTimingFunction AnimationTimingFunction;
			public Action CompletionBlock;
		}

		// The transactions begun on this thread; the one at the bottom is the implicit one.
		[ThreadStatic]
		static Stack<Frame> frames;

		static Stack<Frame> Frames {
			get {
				if (frames == null) {
					frames = new Stack<Frame> ();
					frames.Push (new Frame ());
				}
				return frames;
			}
		}

		static Frame Current { get { return Frames.Peek (); } }

		public static void Begin ()
		{
			Frames.Push (new Frame ());
		}

		public static void Commit ()
		{
			var frame = Frames.Pop ();
			if (Frames.Count == 0)
				Frames.Push (new Frame ());
			if (frame.CompletionBlock != null)
				MainLoop.Post (frame.CompletionBlock);
		}

		public static double AnimationDuration {
			get { return Current.AnimationDuration; }
			set { Current.AnimationDuration = value; }
		}

		public static CAMediaTimingFunction AnimationTimingFunction {
			get { return Current.AnimationTimingFunction; }
			set { Current.AnimationTimingFunction = value; }
		}

		public static Action CompletionBlock {
			get { return Current.CompletionBlock; }
			set { Current.CompletionBlock = value; }
		}
	}
}
