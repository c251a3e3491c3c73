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

		public virtual NSLayoutManager [] LayoutManagers { get { return layoutManagers.ToArray (); } }

		public virtual void AddLayoutManager (NSLayoutManager obj)
		{
			layoutManagers.Add (obj);
		}

		public virtual void RemoveAttribute (string name, NSRange range)
		{
			var key = new NSString (name);
			var changed = new Dictionary<NSDictionary, NSDictionary> ();
			for (int i = (int)range.Location; i < (int)range.Location + (int)range.Length && i < text.Length; i++) {
				var old = attributes [i];
				NSDictionary updated;
				if (!changed.TryGetValue (old, out updated)) {
					var d = new NSMutableDictionary ();
					foreach (var p in old)
						if (!key.Equals (p.Key))
							d.Add (p.Key, p.Value);
					changed [old] = updated = d;
				}
				attributes [i] = updated;
			}
		}
	}
}
