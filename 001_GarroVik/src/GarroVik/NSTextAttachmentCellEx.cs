/*
 * Attachment cell that holds normal and hover images and reports a fixed baseline offset set at
 * construction, which ToImageAttachment uses to shift images vertically.
 */
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	public class NSTextAttachmentCellEx : NSTextAttachmentCell
	{
		/// <summary>
		/// 鼠标进入，悬停状态的图
		/// </summary>
		public NSImage HoverImage { get; set; }
		/// <summary>
		/// 未悬停状态的图
		/// </summary>
		public NSImage NormalImage { get; set; }

        private CGPoint _baselineOffset = CGPoint.Empty;
		public NSTextAttachmentCellEx(CGPoint baselineOffset)
		{
            _baselineOffset = baselineOffset;
		}
		public override CGPoint CellBaselineOffset => _baselineOffset;
	}
}
