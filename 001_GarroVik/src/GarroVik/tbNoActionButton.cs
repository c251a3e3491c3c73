/*
 * Shows an image to the left of a left-aligned title, with no border or focus ring, and ignores
 * mouse presses because MouseDown does nothing.
 */
using AppKit;
using Foundation;
#region pretty code
namespace GarroVik
{
	/// <summary>
	/// 不可点击按钮
	/// </summary>
	public sealed class tbNoActionButton : NSButton
	{
		public tbNoActionButton (CoreGraphics.CGRect rect, AppKit.NSImage image, string title, string identity)
		{
			Frame = rect;
			SetButtonType (NSButtonType.Toggle);
			Image = image;
			ImagePosition = NSCellImagePosition.ImageLeft;
			Bordered = false;
			Alignment = NSTextAlignment.Left;
			Title = title;
			Identifier = identity;
			FocusRingType = NSFocusRingType.None;
		}

		/// <summary>
		/// Left empty, so a mouse press starts no tracking, toggling or action.
		/// </summary>
		public override void MouseDown(AppKit.NSEvent theEvent)
		{
		}
	}
}
#endregion
