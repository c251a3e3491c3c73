// Stand-in for Apple's frameworks (Xamarin.Mac): AppKit's table columns. They keep their identifier,
// header cell and width.
using System;
using Foundation;

namespace AppKit
{
	public partial class NSTableColumn : NSObject
	{
		public NSTableColumn () { }
		public NSTableColumn (IntPtr handle) : base (handle) { }
		public NSTableColumn (NSCoder coder) : base (coder) { }
		protected NSTableColumn (NSObjectFlag t) : base (t) { }
		public NSTableColumn (string identifier) { Identifier = identifier; }

		NSCell headerCell;

		public virtual string Identifier { get; set; }
		public virtual nfloat Width { get; set; } = 100;
		public virtual NSTableView TableView { get; set; }
		public virtual NSSortDescriptor SortDescriptorPrototype { get; set; }

		public virtual NSCell HeaderCell {
			get {
				if (headerCell == null)
					headerCell = new NSTableHeaderCell ();
				return headerCell;
			}
			set { headerCell = value; }
		}
	}
}
