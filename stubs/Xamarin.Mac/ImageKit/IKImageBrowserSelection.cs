// Stand-in for Apple's frameworks (Xamarin.Mac): the members of ImageKit's browser and data source that take Foundation's index sets and AppKit's pasteboard. The selection keeps what is set.
using System;
using AppKit;
using Foundation;

namespace ImageKit
{
	public partial class IKImageBrowserDataSource
	{
		public virtual nint WriteItemsToPasteboard (IKImageBrowserView aBrowser, NSIndexSet itemIndexes, NSPasteboard pasteboard) { return 0; }
	}

	public partial class IKImageBrowserView
	{
		public NSIndexSet SelectionIndexes { get; private set; } = new NSIndexSet ();

		public void SelectItemsAt (NSIndexSet indexes, bool extendSelection)
		{
			SelectionIndexes = indexes;
			if (SelectionDidChange != null)
				SelectionDidChange (this, EventArgs.Empty);
		}
	}
}
