// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's collection view items.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSCollectionViewItem : NSViewController
	{
		public NSCollectionViewItem () { }
		public NSCollectionViewItem (IntPtr handle) : base (handle) { }
		public NSCollectionViewItem (NSCoder coder) : base (coder) { }
		protected NSCollectionViewItem (NSObjectFlag t) : base (t) { }
	}
}
