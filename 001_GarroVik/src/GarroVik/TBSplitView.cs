/*
 * NSSplitView registered as TBSplitView for Objective-C lookup, drawing its divider in
 * ThemeColor.Gainsboro and otherwise inheriting all behaviour.
 */
using AppKit;
namespace GarroVik
{
	[Foundation.Register("TBSplitView")]
	public class TBSplitView : NSSplitView
	{
		public TBSplitView (System.IntPtr handle) : base (handle)
		{
		}
		public TBSplitView()
		{
		}
		public override NSColor DividerColor{
			get{ return ThemeColor.Gainsboro; } 
		}
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
