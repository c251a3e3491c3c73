/*
 * Draws a cell with a 16-point icon at the left and tail-truncated text to its right.
 * ImageRectForBounds places the icon, and DrawInteriorWithFrame draws DisplayIcon there. It then
 * shifts the frame past the icon and hands it to the base cell to draw the text.
 * TitleRectForBounds and CellSizeForBounds use the same 22-point offset, so text layout and
 * measured width agree. EditWithFrame moves the field editor over the text area, building a
 * mouse-down event when none is passed.
 */
using System;
using AppKit;
using CoreGraphics;
using Foundation;

namespace GarroVik
{
    public class FileBrowserCell : NSCell
    {
        /// <summary>
        /// Icon width and height in points; together with ICON_INSET_VERT it also fixes the cell
        /// height.
        /// </summary>
        private const float ICON_SIZE = 16.0f;
        private const float ICON_INSET_HORIZ = 4.0f;
        private const float ICON_TEXT_SPACING = 2.0f;
        private const float ICON_INSET_VERT = 2.0f;
        public NSImage DisplayIcon { get; set; }



        public FileBrowserCell()
        {
        }

        /// <summary>
        /// Initialize runs only from this handle constructor, so cells made with the parameterless
        /// constructor keep the base alignment, line break mode and font.
        /// </summary>
        public FileBrowserCell(IntPtr handle) : base(handle)
        {

            Initialize();
        }

        private void Initialize()
        {
            Alignment = NSTextAlignment.Left;
            LineBreakMode = NSLineBreakMode.TruncatingTail;

            // Keeps the current font family and sets its size to 13 points.
            Font = NSFont.FromFontName(Font.FontName, 13);
        }

        public override CGRect ImageRectForBounds(CGRect theRect)
        {
            theRect.X += ICON_INSET_HORIZ;
            theRect.Width = ICON_SIZE;
            // Centres the icon vertically: for a 20-point-high rect at Y=0, Y becomes (20-16)/2 =
            // 2.
            theRect.Y += (theRect.Height - ICON_SIZE) / 2;
            theRect.Height = ICON_SIZE;

            return theRect.ToInt();
        }

        public override CGRect TitleRectForBounds(CGRect theRect)
        {
            // 16 + 4 + 2 = 22 points are taken off the left so the title starts after the icon.
            var IconWidthAndSpacing = ICON_SIZE + ICON_INSET_HORIZ + ICON_TEXT_SPACING;
            theRect.X += IconWidthAndSpacing;
            theRect.Width -= IconWidthAndSpacing;

            return base.TitleRectForBounds(theRect);
        }

        public override CGSize CellSizeForBounds(CGRect bounds)
        {
            var cellSize = base.CellSizeForBounds(bounds);
            cellSize.Width += (ICON_INSET_HORIZ + ICON_TEXT_SPACING + ICON_SIZE);
            // Height is set to 16 + 2*2 = 20 whatever height the base cell reports.
            cellSize.Height = ICON_SIZE + (ICON_INSET_VERT * 2);

            return cellSize;
        }

        public override void DrawInteriorWithFrame(CGRect cellFrame, NSView inView)
        {
            var theRect = ImageRectForBounds(cellFrame);


            if (DisplayIcon != null)
            {
                DisplayIcon.Draw(theRect, CGRect.Empty, NSCompositingOperation.SourceOver, 1.0f, true, null);
            }

            var IconWidthAndSpacing = ICON_SIZE + ICON_INSET_HORIZ + ICON_TEXT_SPACING;

            cellFrame.X += IconWidthAndSpacing;
            // Text is drawn 3 points below the top of the frame.
            cellFrame.Y += 3;
            cellFrame.Width -= IconWidthAndSpacing;

            base.DrawInteriorWithFrame(cellFrame, inView);
        }

        public override void EditWithFrame(CGRect aRect, NSView inView, NSText editor, NSObject delegateObject, NSEvent theEvent)
        {
            if (theEvent == null)
            {
                theEvent = NSEvent.MouseEvent(NSEventType.LeftMouseDown, aRect.Location, (NSEventModifierMask)256, DateTimeHelper.CurrentUnixSeconds, inView.Window.WindowNumber, inView.Window.GraphicsContext, 0, 1, 0);
            }

            // The editor starts at a fixed X of 26, is moved down 3 points and is 6 points
            // shorter.
            var IconWidthAndSpacing = 26;
            // Match the editor frame to the area the text is drawn in
            aRect = new CGRect(IconWidthAndSpacing, aRect.Y + 3, aRect.Width - IconWidthAndSpacing + 7, aRect.Height - 6);

            if (theEvent != null)
                base.EditWithFrame(aRect, inView, editor, delegateObject, theEvent);
        }
    }


}
