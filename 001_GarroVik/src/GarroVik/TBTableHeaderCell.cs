/*
 * Draws a column header cell in one of two ways, chosen by the header view that hosts it: the
 * stock system look, or a custom look. The custom look fills a background, shows the sort arrow on
 * the view's current sort cell, places the title by alignment, adds optional top and bottom lines
 * and ends with a short right-hand divider. Colours, font, line and sort settings are all read
 * from the hosting TBTableHeaderView. Sort direction is kept per cell in SortAscending, and cells
 * are matched by column identifier.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
	public class TBTableHeaderCell : NSTableHeaderCell
	{
		public TBTableHeaderCell() { }

        public TBTableHeaderCell(IntPtr handle) : base(handle)
        {
        }

        protected override void Dispose(bool disposing)
        {
        }

        /// <summary>
        /// Null means the column is unsorted and no arrow is drawn; true selects the ascending
        /// indicator image and false the descending one.
        /// </summary>
        public bool? SortAscending { get; set; }

        /// <summary>
        /// Two cells count as the same column when the Compare extension matches their Identifier
        /// strings, which the header view copies from each column.
        /// </summary>
        public bool IsEqual(TBTableHeaderCell cell)
        {
            if (cell == null)
            {
                return false;
            }

            return cell.Identifier.Compare(Identifier);
        }

		public override void DrawWithFrame(CGRect cellFrame, NSView inView)
		{
			var tableHeaderView = inView as TBTableHeaderView;
			if (!tableHeaderView.CanDrawHeaderCellFrame)
			{
				return;
			}

			if (tableHeaderView.UseSystemstyle)
			{
				base.DrawWithFrame(cellFrame, inView);
				return;
			}

			// The pool releases the autoreleased images and strings created while drawing once the
			// cell has been drawn.
			using (var localPool = new NSAutoreleasePool())
			{
				var mbc = tableHeaderView.HeaderCellBackgroundColor;
				var mtlc = tableHeaderView.LineColor ?? ThemeColor.LightGray;

                var IsPutLineTop = tableHeaderView.AllowDrawTopLine;
				var IsPutLineBottom = tableHeaderView.AllowDrawBottomLine;

                var canSort = tableHeaderView.AllowColumnSort;

				CGRect frameImage = new CGRect();
				CGRect fromImage = new CGRect();

                if (mbc != null)
                {
                    mbc.Set();
                    NSBezierPath.FillRect(cellFrame);
                }

                // The arrow is right-aligned with a 4-point margin and centred vertically: with a
                // 30-point header and a 9-point image, y = (30 - 9) / 2 = 10.5.
                if (canSort && IsEqual(tableHeaderView.CurrentSortHeaderCell))
                {
					if (tableHeaderView.CurrentSortHeaderCell.SortAscending != null)
                    {
                        using (NSImage image = NSImage.ImageNamed(
							tableHeaderView.CurrentSortHeaderCell.SortAscending == true 
                            ? "NSAscendingSortIndicator" : "NSDescendingSortIndicator"))
						{
							frameImage = new CGRect(cellFrame.Right - image.Size.Width - 4, (cellFrame.Height - image.Size.Height) / 2, image.Size.Width, image.Size.Height);
							fromImage = new CGRect(0, 0, image.Size.Width, image.Size.Height);
							image.DrawInRect(frameImage.ToInt(), fromImage, NSCompositingOperation.SourceOver, 1.0f);
						}
					}
				}

				if (this.StringValue.IsNotEmpty())
				{
					using (var title = new NSString(this.StringValue))
					{
						var x = cellFrame.MinX();
						var y = (cellFrame.Height - AttributedStringValue.Size.Height) / 2 - 2;

						if (Alignment == NSTextAlignment.Center)
						{
							x += (cellFrame.Width - title.StringSize(tableHeaderView.StringAttributes).Width) / 2;
						}
						else if (Alignment == NSTextAlignment.Right)
						{
							// The right-aligned title stops 14 points short of the right edge: at
							// width 100 with a 40-point title, x = MinX + 46.
							x += cellFrame.Width - 14 - title.StringSize(tableHeaderView.StringAttributes).Width;
						}
						else
						{
							x += 4;
						}

                        title.DrawString(new CGPoint(x, y).ToInt(), tableHeaderView.StringAttributes);
					}
				}

				if (IsPutLineTop || IsPutLineBottom)
				{
					mtlc.Set();

					if (IsPutLineBottom)
					{
						var startPoint = CGPoint.Empty;
						var endPoint = CGPoint.Empty;

						startPoint.X = cellFrame.X;
						startPoint.Y = cellFrame.Y + cellFrame.Height;

						endPoint.X = cellFrame.X + cellFrame.Width;
						endPoint.Y = cellFrame.Y + cellFrame.Height;

						NSBezierPath.StrokeLine(startPoint, endPoint);
					}

					if (IsPutLineTop)
					{
						var startPoint = CGPoint.Empty;
						var endPoint = CGPoint.Empty;

						startPoint.X = cellFrame.X;
						startPoint.Y = cellFrame.Y;

						endPoint.X = cellFrame.X + cellFrame.Width;
						endPoint.Y = cellFrame.Y;

						NSBezierPath.StrokeLine(startPoint, endPoint);
					}
				}

				// The divider sits just past the right edge and is inset 8 points top and bottom,
				// so a 30-point header gets a 14-point line.
				if (StringValue.IsNotEmpty())
				{
					NSColor.LightGray.ColorWithAlphaComponent(0.7f).Set();
					NSBezierPath.FillRect(new CGRect(cellFrame.X + cellFrame.Width, cellFrame.Y + 8, 1, cellFrame.Height - 16));
				}
            }
		}
	}
}
