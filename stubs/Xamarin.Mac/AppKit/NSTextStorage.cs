// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's text storage, the attributed text of a text
// view. It keeps its layout managers.
using System;
using System.Collections.Generic;
using Foundation;

namespace AppKit
{
	public partial class NSTextStorage : NSMutableAttributedString
	{
		public NSTextStorage () { }
		public NSTextStorage (NSAttributedString str) : base (str) { }

		readonly List<NSLayoutManager> layoutManagers = new List<NSLayoutManager> ();

		public virtual void AddLayoutManager (NSLayoutManager obj)
		{
			layoutManagers.Add (obj);
		}
	}
}
