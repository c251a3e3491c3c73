// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's collection views.
using System;
using CoreGraphics;
using Foundation;

namespace AppKit
{
	public partial class NSCollectionView : NSView
	{
		public NSCollectionView () { }
		public NSCollectionView (CGRect frameRect) : base (frameRect) { }
		public NSCollectionView (IntPtr handle) : base (handle) { }
		public NSCollectionView (NSCoder coder) : base (coder) { }
		protected NSCollectionView (NSObjectFlag t) : base (t) { }
	}

	public partial class NSCollectionViewDelegate : NSObject
	{
		public NSCollectionViewDelegate () { }
		public NSCollectionViewDelegate (IntPtr handle) : base (handle) { }
		public NSCollectionViewDelegate (NSCoder coder) : base (coder) { }
		protected NSCollectionViewDelegate (NSObjectFlag t) : base (t) { }
	}

	public partial class NSCollectionViewDataSource : NSObject
	{
		public NSCollectionViewDataSource () { }
		public NSCollectionViewDataSource (IntPtr handle) : base (handle) { }
		public NSCollectionViewDataSource (NSCoder coder) : base (coder) { }
		protected NSCollectionViewDataSource (NSObjectFlag t) : base (t) { }
	}

	public enum NSCollectionViewDropOperation : long
	{
		On,
		Before,
	}
}
