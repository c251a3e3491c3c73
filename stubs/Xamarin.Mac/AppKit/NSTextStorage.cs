// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's text storage. It keeps its layout managers.
using System;
using System.Collections.Generic;
using Foundation;

namespace AppKit
{
	public partial class NSTextStorage : NSObject
	{
		public NSTextStorage () { }
		public NSTextStorage (IntPtr handle) : base (handle) { }
		public NSTextStorage (NSCoder coder) : base (coder) { }
		protected NSTextStorage (NSObjectFlag t) : base (t) { }

		readonly List<NSLayoutManager> layoutManagers = new List<NSLayoutManager> ();

		public virtual NSLayoutManager [] LayoutManagers { get { return layoutManagers.ToArray (); } }

		public virtual void AddLayoutManager (NSLayoutManager obj)
		{
			layoutManagers.Add (obj);
		}
	}
}
