// Stand-in for Apple's frameworks (Xamarin.Mac): ImageKit's image browser, its items, cells and data sources, and the slideshow data source. The browser keeps what is set and draws nothing.
using System;
using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;

namespace ImageKit
{
	[Flags]
	public enum IKCellsStyle : ulong
	{
		None = 0,
		Shadowed = 1,
		Outlined = 2,
		Titled = 4,
		Subtitled = 8,
	}

	public class IKImageBrowserViewIndexEventArgs : EventArgs
	{
		public IKImageBrowserViewIndexEventArgs (nint index) { Index = index; }

		public nint Index { get; set; }
	}

	public interface IIKImageBrowserItem
	{
		string ImageUID { get; }
		NSString ImageRepresentationType { get; }
		NSObject ImageRepresentation { get; }
		nint ImageVersion { get; }
		string ImageTitle { get; }
		string ImageSubtitle { get; }
	}

	public partial class IKImageBrowserItem : NSObject, IIKImageBrowserItem
	{
		public static readonly NSString NSImageRepresentationType = new NSString ("IKImageBrowserNSImageRepresentationType");

		public IKImageBrowserItem () { }

		public virtual string ImageUID { get { return null; } }
		public virtual NSString ImageRepresentationType { get { return null; } }
		public virtual NSObject ImageRepresentation { get { return null; } }
		public virtual nint ImageVersion { get { return 0; } }
		public virtual string ImageTitle { get { return null; } }
		public virtual string ImageSubtitle { get { return null; } }
	}

	public partial class IKImageBrowserCell : NSObject
	{
		public IKImageBrowserCell () { }

		public virtual CALayer Layer (string layerType) { return null; }
	}

	public partial class IKImageBrowserDataSource : NSObject
	{
		public static readonly NSString GroupRangeKey = new NSString ("IKImageBrowserGroupRangeKey");
		public static readonly NSString GroupTitleKey = new NSString ("IKImageBrowserGroupTitleKey");
		public static readonly NSString GroupStyleKey = new NSString ("IKImageBrowserGroupStyleKey");

		public IKImageBrowserDataSource () { }

		public virtual nint ItemCount (IKImageBrowserView aBrowser) { return 0; }
		public virtual IIKImageBrowserItem GetItem (IKImageBrowserView aBrowser, nint index) { return null; }
		public virtual nint WriteItemsToPasteboard (IKImageBrowserView aBrowser, NSIndexSet itemIndexes, NSPasteboard pasteboard) { return 0; }
		public virtual nint GroupCount (IKImageBrowserView aBrowser) { return 0; }
		public virtual NSDictionary GetGroup (IKImageBrowserView aBrowser, nint index) { return null; }
	}

	[Register ("IKImageBrowserView", true)]
	public partial class IKImageBrowserView : NSView
	{
		public IKImageBrowserView () { }
		public IKImageBrowserView (IntPtr handle) : base (handle) { }
		public IKImageBrowserView (NSCoder coder) : base (coder) { }

		public event EventHandler<IKImageBrowserViewIndexEventArgs> CellWasDoubleClicked;
		public event EventHandler SelectionDidChange;

		public IKImageBrowserDataSource DataSource { get; set; }
		public NSObject DraggingDestinationDelegate { get; set; }
		public IKCellsStyle CellsStyleMask { get; set; }
		public CGSize CellSize { get; set; } = new CGSize (100, 100);
		public float ZoomValue { get; set; }
		public NSIndexSet SelectionIndexes { get; private set; } = new NSIndexSet ();

		public virtual IKImageBrowserCell NewCell (IIKImageBrowserItem representedItem) { return new IKImageBrowserCell (); }

		public void ReloadData () { }
		public void ScrollIndexToVisible (nint index) { }

		public void SelectItemsAt (NSIndexSet indexes, bool extendSelection)
		{
			SelectionIndexes = indexes;
			if (SelectionDidChange != null)
				SelectionDidChange (this, EventArgs.Empty);
		}
	}

	public partial class IKSlideshowDataSource : NSObject
	{
		public IKSlideshowDataSource () { }

		public virtual nint ItemCount { get { return 0; } }
		public virtual NSObject GetItemAt (nint index) { return null; }
	}
}
