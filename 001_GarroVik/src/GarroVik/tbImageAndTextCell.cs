using System;
using System.Linq;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using AppKit;
using SeldeVia;

namespace GarroVik
{
	[Register("tbImageAndTextCell")]
	public class tbImageAndTextCell : NSTextFieldCell
	{
		const float _kIconImageSize = 16.0f;
		const float _kImageOriginXOffset = 3;
		const float _kImageOriginYOffset = 1;
		const float _kTextOriginXOffset = 2;
		const float _kTextOriginYOffset = 2;
		const float _kTextHeightAdjust = 4;
		const float _kTextWidthAdjust = 4;

		private NSImage _displayIcon;

		/// <summary>
		/// 显示未读数量
		/// </summary>
		public int DisplayCount
		{
			set;
			get;
		}
		/// <summary>
		/// 是否伸展图片
		/// </summary>
		public bool StretchImage { set; get; }

		/// <summary>
		/// 显示底纹
		/// </summary>
		public NSImage DisplayCountActiveBackgroup { get; set; }


		/// <summary>
		/// 显示底纹
		/// </summary>
		public NSImage DisplayCountUnactiveBackgroup { get; set; }

		NSMutableDictionary _activeattribDict;
		NSMutableDictionary _unactiveattribDict;


		/// <summary>
		/// Image is kept in a private field instead of the base NSCell image, so the base cell
		/// never draws it; DrawWithFrame draws it itself.
		/// </summary>
		public override NSImage Image
		{
			get
			{
				return this._displayIcon;
			}
			set
			{
				this._displayIcon = value;
			}
		}

		/// <summary>
		/// Is without border , in the middle
		/// </summary>
		public bool IsSpecialCell { set; get; }


		public bool IsRowSelected { set; get; }


		void ReleaseDesignerOutlets()
		{
		}



		public tbImageAndTextCell()
		{
			try
			{
				IsRowSelected = false;
				// Badge text attributes default to the 9-point font; DrawWithFrame swaps sizes per
				// count.
				_activeattribDict = getActiveAttrible(9);
				_unactiveattribDict = getUnActiveAttrible(9);

			}
			catch (Exception ex)
			{
				Console.WriteLine("tbImageAndTextCell.ex = " + ex.Message);
			}
		}

		public tbImageAndTextCell(IntPtr handle)
			: base(handle)
		{
		}

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
		}

		public override void AwakeFromNib()
		{
			base.AwakeFromNib();
			try
			{
				// Clears any image assigned from the nib so only code-set icons are shown.
				Image = null;
				_activeattribDict = getActiveAttrible(9);
				_unactiveattribDict = getUnActiveAttrible(9);

			}
			catch (Exception ex)
			{
				Console.WriteLine("tbImageAndTextCell.ex = " + ex.Message);
			}
		}

		private NSMutableDictionary getActiveAttrible(float fontsize)
		{
			var style = new NSMutableParagraphStyle();
			style.Alignment = NSTextAlignment.Center;
			NSMutableDictionary dictionary = new NSMutableDictionary();
			dictionary.SetValueForKey(ThemeColor.BlackTextColor, NSStringAttributeKey.ForegroundColor);
			dictionary.SetValueForKey(style, NSStringAttributeKey.ParagraphStyle);
			dictionary.SetValueForKey(new NSNumber(0), NSStringAttributeKey.StrokeWidth);
			dictionary.SetValueForKey(	ThemeFont.SystemFontOfSize(fontsize), NSStringAttributeKey.Font);
			return dictionary;
		}


		private NSMutableDictionary getUnActiveAttrible(float fontsize)
		{
			var style = new NSMutableParagraphStyle();
			style.Alignment = NSTextAlignment.Center;
			NSMutableDictionary dictionary = new NSMutableDictionary();
			dictionary.SetValueForKey(ThemeColor.White, NSStringAttributeKey.ForegroundColor);
			dictionary.SetValueForKey(style, NSStringAttributeKey.ParagraphStyle);
			dictionary.SetValueForKey(new NSNumber(0), NSStringAttributeKey.StrokeWidth);
			dictionary.SetValueForKey(ThemeFont.SystemFontOfSize(fontsize), NSStringAttributeKey.Font);
			return dictionary;
		}






		/// <summary>
		/// Returns a value indicating whether the cell is draw as a group cell:
		/// the image is null and the text is not empty.
		/// </summary>

		#region Draw

		private bool isGroupCell
		{
			get
			{
				// A group cell has text but no icon; it is drawn with only the title, vertically
				// centred.
				return this.Image == null && this.Title != null && this.Title.Length > 0;
			}
		}

		/// <summary>
		/// Calculates the image rectangle base on the given rectangle.
		/// </summary>
		/// <param name="theRect">The source rectangle.</param>
		/// <returns>The calculated rectangle.</returns>
		public override CGRect ImageRectForBounds(CGRect theRect)
		{
			CGRect result = CGRect.Empty;
			if (_displayIcon != null)
			{
				String sTitle = this.Title;
				CGSize stretchedSize = this._displayIcon.Size;

				// An icon taller than the row is shrunk to a square of row height minus 4, so the
				// width follows the height even for non-square icons.
				if (stretchedSize.Height > theRect.Height)
				{
					stretchedSize.Height = theRect.Height - 4;
					stretchedSize.Width = theRect.Height - 4;
				}

				if (StretchImage)
				{
					// With StretchImage, an icon shorter than two thirds of the row height is
					// enlarged to the same square of row height minus 4.
					if (stretchedSize.Height < theRect.Height - (theRect.Height / 3))
					{
						stretchedSize.Height = theRect.Height - 4;
						stretchedSize.Width = theRect.Height - 4;
					}
				}

				result.Size = stretchedSize;

				if (sTitle == null)
					sTitle = "";
				// With no title the icon is placed by the cell alignment; any other alignment, or
				// a non-empty title, uses the fixed left offset.
				if (sTitle.Length == 0)
				{
					if (Alignment == NSTextAlignment.Center)
					{
						result.X = (theRect.Width - stretchedSize.Width) / 2;
					}
					else if (Alignment == NSTextAlignment.Left)
					{
						result.X = theRect.X;
					}
					else if (Alignment == NSTextAlignment.Right)
					{
						result.X = theRect.X + (theRect.Width - stretchedSize.Width);
					}
					else
					{
						result.X = theRect.X + _kImageOriginXOffset;
					}
				}
				else
					result.X = theRect.X + _kImageOriginXOffset;


				// Centres the icon vertically in the given rectangle whatever size was chosen
				// above.
				result.Y = theRect.Y + (theRect.Size.Height - result.Size.Height) / 2;
			}
			return result;
		}

		public override void EditWithFrame(CGRect aRect, NSView inView, NSText editor, NSObject delegateObject, NSEvent theEvent)
		{
			base.EditWithFrame(aRect, inView, editor, delegateObject, theEvent);
		}



		/// <summary>
		/// Calculate the title rectangle from the specified rectangle.
		/// </summary>
		/// <param name="theRect">The source rectangle</param>
		/// <returns>The calculated rebct</returns>
		public override CGRect TitleRectForBounds(CGRect theRect)
		{
			CGRect result = CGRect.Empty;
			// Text starts after the icon's own width, not the stretched width from
			// ImageRectForBounds, so a stretched icon can overlap the text.
			if (_displayIcon != null)
			{
				nfloat imageSize = _displayIcon.Size.Width;
				result = theRect;
				result.X += _kImageOriginXOffset + imageSize;
				result.Width -= _kImageOriginXOffset + imageSize;
			}
			else
				result = base.TitleRectForBounds(theRect);

			return result;
		}

		/// <summary>
		/// Draw the image with title surrounded in the given frame.
		/// </summary>
		/// <param name="cellFrame">The frame the cell resides.</param>
		/// <param name="inView">The parent view.</param>
		public override void DrawWithFrame(CGRect cellFrame, NSView inView)
		{
			try
			{
				CGRect imageFrame = CGRect.Empty;

				CGRect dest = CGRect.Empty;
				CGRect source = CGRect.Empty;
				CGRect cRect = cellFrame;

				// Vertical offset that centres the single-line title in the cell; group cells and
				// special cells shift the frame down by it.
				nfloat offy = ((cellFrame.Height - this.AttributedStringValue.Size.Height) / 2);
				if (DisplayCount > 0)
				{
					try
					{
						NSImage background = null;

						if (IsRowSelected)
						{
							background = DisplayCountActiveBackgroup;
						}
						else
						{
							background = DisplayCountUnactiveBackgroup;
						}

						if (background != null)
						{
							// The badge X works out to ControlView width minus cell width plus 2 ×
							// (185 − cell width) below that; with a 185-wide cell it is simply the
							// control view's width minus the cell width.
							var initWidth = 185.0f;
							dest = new CGRect(
								cRect.Width - (ControlView.Frame.Width - initWidth) + (initWidth - cRect.Width),
								cRect.Y + (cRect.Height - background.Size.Height) / 2,
								background.Size.Width, background.Size.Height).ToInt();

							source = new CGRect(0, 0, background.Size.Width, background.Size.Height);
							using (NSDictionary HintDict = new NSDictionary())
								background.Draw(dest,
												source,
												NSCompositingOperation.SourceOver,
												1.0f,
												true,
												HintDict);
							var str = new NSString(DisplayCount.ToString());

							// Counts of four or more digits drop the badge font from 9 to 8 points
							// so the number still fits the badge image; both dictionaries are
							// rebuilt on every draw.
							if (DisplayCount >= 1000)
							{
								_activeattribDict = getActiveAttrible(8);
								_unactiveattribDict = getUnActiveAttrible(8);
							}
							else
							{
								_activeattribDict = getActiveAttrible(9);
								_unactiveattribDict = getUnActiveAttrible(9);

							}
							if (IsRowSelected)
							{
								if (_activeattribDict == null)
									_activeattribDict = getActiveAttrible(9);
								str.DrawString(dest, _activeattribDict);
							}
							else
							{
								if (_unactiveattribDict == null)
									_unactiveattribDict = getUnActiveAttrible(9);
								str.DrawString(dest, _unactiveattribDict);
							}
						}
					}
					catch (Exception ex)
					{
						Console.WriteLine("DrawWithFrame.ex=" + ex.Message);
					}
				}

				if (Image != null)
				{
					imageFrame = CGRect.Empty;
					dest = cellFrame;
					// Special cells put the icon below the title, or centred horizontally when
					// there is no title.
					if (IsSpecialCell)
					{
						dest = ImageRectForBounds(cellFrame);

						source = new CGRect(0, 0, Image.Size.Width, Image.Size.Height);
						offy = ((cellFrame.Height - this.AttributedStringValue.Size.Height - source.Height) / 2);

						if (Title == null || Title.Length == 0)
						{
							dest.X = cellFrame.Left + (cellFrame.Width - dest.Width) / 2;

						}
						else
						{
							dest.Y = cellFrame.Top + offy + this.AttributedStringValue.Size.Height + 2;
						}



						using (NSDictionary HintDict = new NSDictionary())
							Image.Draw(dest,
									   source,
									   NSCompositingOperation.SourceOver,
									   1.0f,
									   true,
									   HintDict);

						// The title then takes the remaining frame, starting 4 points in and
						// pushed down by offy.
						cellFrame.X += 4;
						cellFrame.Y += offy;
						cellFrame.Width -= dest.Width + 4;
						cellFrame.Height -= offy;
					}
					else
					{
						dest = ImageRectForBounds(cellFrame);

						source = new CGRect(0, 0, Image.Size.Width, Image.Size.Height);

						if (Title == null || Title.Length == 0)
						{
							if (Alignment == NSTextAlignment.Center)
							{
								dest.X = cellFrame.Left + (cellFrame.Width - dest.Width) / 2;
							}
							else if (Alignment == NSTextAlignment.Left)
							{
								dest.X = cellFrame.Left;
							}
							else if (Alignment == NSTextAlignment.Right)
							{
								dest.X = cellFrame.Left + (cellFrame.Width - dest.Width);
							}
						}
						using (NSDictionary HintDict = new NSDictionary())
							Image.Draw(dest,
									   source,
									   NSCompositingOperation.SourceOver,
									   1.0f,
									   true,
									   HintDict);

						// Normal cells draw the title to the right of the icon with a 4-point gap.
						cellFrame.X += dest.Width + 4;
						cellFrame.Width -= dest.Width + 4;
					}

					base.DrawWithFrame(cellFrame, inView);
				}
				else if (isGroupCell)
				{
					cellFrame.Y += offy;
					cellFrame.Height -= offy;
					base.DrawWithFrame(cellFrame, inView);
				}
			}
			catch (Exception ex)
			{
				Console.WriteLine("tbImageAndTextCell.DrawWithFrame.ex = {0}", ex.StackTrace);
			}

		}
		#endregion
	}
}
