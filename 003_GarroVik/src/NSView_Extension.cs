/*
 * Extension methods that adjust AppKit windows, views, text fields, buttons, menus, and table and
 * outline views. They cover hiding title-bar buttons, choosing an appearance, centering windows
 * and views, styling and measuring attributed text, sizing buttons, pruning subview trees, and
 * tidying menu separators. Each method acts only on the object it is called on and the arguments
 * passed in, and keeps no state between calls, so they can be called in any order. Several text
 * helpers build an attributed string or paragraph style, push it into the control, then dispose of
 * the managed wrapper they created.
 */
using System;
using System.Linq;

using AppKit;
using CoreGraphics;
using Foundation;
using SeldeVia;

namespace GarroVik
{
    public static class NSView_Extension
    {
        /// <summary>
        /// Reaches the title bar by taking the close button's superview's superview and hiding that
        /// view. It does nothing if the window is null or has no close button.
        /// </summary>
        public static void HideTitleBar(this NSWindow window)
        {
            if (window == null)
                return;

            NSButton btn = window.StandardWindowButton(NSWindowButton.CloseButton);

            if (btn == null)
                return;

            NSView titleBarView = btn.Superview.Superview;

            if (titleBarView != null)
                titleBarView.Hidden = true;
        }

        /// <summary>
        /// Hides every view beside the close button, in the same container, for which
        /// IsEqualOrSubclassOf&lt;NSButton&gt;() is true. The minimize and zoom buttons are
        /// included when they share that container.
        /// </summary>
        public static void HideStandardButtons(this NSWindow window)
        {
            if (window == null)
                return;

            NSButton btn = window.StandardWindowButton(NSWindowButton.CloseButton);
            if (btn == null)
                return;

            foreach (NSView subView in btn.Superview.Subviews)
            {
                if (subView.IsEqualOrSubclassOf<NSButton>())
                {
                    subView.Hidden = true;
                }
            }
        }

        /// <summary>
        /// The optional handler is added to the button's Activated event even though the button is
        /// hidden. Each call adds another subscription, so calling this twice makes the handler run
        /// twice per activation.
        /// </summary>
        public static void HideStandWindowButton(this NSWindow window, NSWindowButton b, EventHandler action = null)
        {
            NSButton btn = window.StandardWindowButton(b);
            if (btn != null)
            {
                btn.Hidden = true;
                
                if (action != null)
                {
                    btn.Activated += action;
                }
            }
        }

        /// <summary>
        /// Applies the appearance only when the string returned by Common.GetMacOSVersion(2) sorts
        /// at or after the given string, using a culture-sensitive string comparison rather than a
        /// numeric one.
        /// </summary>
        public static void UseAquaAppearnce(this NSWindow window)
        {
            if (Common.GetMacOSVersion(2).CompareTo("10.1306") >= 0)
                window.Appearance = NSAppearance.GetAppearance(NSAppearance.NameAqua);
        }

        public static void UseDarkAppearnce(this NSWindow window)
        {
            if (Common.GetMacOSVersion(2).CompareTo("10.1306") >= 0)
                window.Appearance = NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);
        }

        /// <summary>
        /// Centers the window in its screen's VisibleFrame, so the menu bar and Dock are left out.
        /// For a visible frame at (0,0) sized 1440x875 and a 600x400 window, the origin is (420,
        /// 437.5) before ToInt. Any exception, such as one raised when Window or Screen is null, is
        /// logged as a warning and not rethrown.
        /// </summary>
        public static void ToCenter(this NSWindowController controller)
        {
            try
            {
                var window = controller.Window;
                var frame = controller.Window.Frame;
                var screen = controller.Window.Screen.VisibleFrame;

                var point = new CGPoint(
                    screen.X + (screen.Width - frame.Width) / 2f,
                    screen.Y + (screen.Height - frame.Height) / 2f).ToInt();

                window.SetFrameOrigin(point);
            }
            catch (Exception ex)
            {
                Log.Warning(ex, $"NSWindowController.ToCenter");
            }
        }

        /// <summary>
        /// With no owner window this falls back to centering on the screen. Otherwise it adds half
        /// the size difference to the owner's Left and Top. For an 800x600 owner and a 400x300
        /// window, the offsets are x=200 and y=150.
        /// </summary>
        public static void ToCenter(this NSWindowController controller, NSWindow ownerWindow)
        {
            if (ownerWindow == null)
            {
                ToCenter(controller);
            }
            else
            {
                try
                {
                    var window = controller.Window;
                    var frame = ownerWindow.Frame;
                    var frame1 = window.Frame;
                    var x = (frame.Width - frame1.Width) / 2f;
                    var y = (frame.Height - frame1.Height) / 2f;

                    window.SetFrameOrigin(new CGPoint(frame.Left + x, frame.Top + y));
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, $"NSWindowController.ToCenter");
                }
            }
        }

        /// <summary>
        /// Same behavior as HideStandWindowButton: it hides the button and adds the optional
        /// handler to Activated, once per call.
        /// </summary>
        public static void StandWindowButtonHide(this NSWindow window, NSWindowButton b, EventHandler action = null)
        {
            NSButton btn = window.StandardWindowButton(b);
            if (btn != null)
            {
                btn.Hidden = true;
                
                if (action != null)
                {
                    btn.Activated += action;
                }
            }
        }

        /// <summary>
        /// Wraps the whole text in one font and color, then applies a paragraph style across the
        /// full range. A paragraphSpacing of -1 is a sentinel that leaves the style's default
        /// paragraph spacing unchanged. The wrappers are disposed only after the field has been
        /// given the string.
        /// </summary>
        public static void SetAttribute(this NSTextField textField, string text, NSColor textColor, NSFont textFont, NSLineBreakMode lineBreakMode = NSLineBreakMode.ByWordWrapping, float lineSpacing = 4, NSTextAlignment textAlignment = NSTextAlignment.Left, float paragraphSpacing = -1)
        {
            var attribString = new NSMutableAttributedString();
            attribString.BeginEditing();
            var attrib = new NSAttributedString(text, textFont, textColor) ;
            attribString.Append(attrib);

            var style = new NSMutableParagraphStyle
            {
                LineBreakMode = lineBreakMode,
                LineSpacing = lineSpacing,
                Alignment = textAlignment
            };

            if (paragraphSpacing != -1)
            {
                style.ParagraphSpacing = paragraphSpacing;
            }

            attribString.AddAttribute(NSStringAttributeKey.ParagraphStyle, style, new NSRange(0, attribString.Length));
            attribString.EndEditing();
            textField.AttributedStringValue = attribString;
            style.Dispose();
            attribString.Dispose();
        }


        /// <summary>
        /// Replaces the span from the first '{' through the first '}' with replaceText, drawn in
        /// its own font and color. For example, "Hi {name}!" becomes "Hi " + replaceText + "!". If
        /// either brace is missing, the text is used unchanged in the base style.
        /// </summary>
        public static void SetAttribute(this NSTextField textField, string text, NSColor textColor, NSFont textFont, 
                                        string replaceText,
                                        NSColor replaceTextColor, NSFont replaceTextFont, 
                                        NSLineBreakMode lineBreakMode = NSLineBreakMode.ByWordWrapping, 
                                        float lineSpacing = 4, 
                                        NSTextAlignment textAlignment = NSTextAlignment.Left,
                                        float paragraphSpacing = -1)
        {
            var attribString = new NSMutableAttributedString();
            attribString.BeginEditing();
            var index = text.IndexOf('{');
            var endIndex = text.IndexOf('}');

            if (index >= 0 && endIndex >= 0)
            {
                var attrib = new NSAttributedString(text.Substring(0, index), textFont, textColor);
                var attrib1 = new NSAttributedString(replaceText, replaceTextFont, replaceTextColor);
                var attrib2 = new NSAttributedString(text.Substring(endIndex + 1), textFont, textColor);

                attribString.Append(attrib);
                attribString.Append(attrib1);
                attribString.Append(attrib2);
            }
            else
            {
                var attrib = new NSAttributedString(text, textFont, textColor);
                attribString.Append(attrib);
            }

            var style = new NSMutableParagraphStyle
            {
                LineBreakMode = lineBreakMode,
                LineSpacing = lineSpacing,
                Alignment = textAlignment
            };

            if (paragraphSpacing != -1)
            {
                style.ParagraphSpacing = paragraphSpacing;
            }

            // The style is added after all pieces are appended, so its range covers the whole
            // string, including the replaced segment.
            attribString.AddAttribute(NSStringAttributeKey.ParagraphStyle, style, new NSRange(0, attribString.Length));
            attribString.EndEditing();
            textField.AttributedStringValue = attribString;
            style.Dispose();
            attribString.Dispose();
        }

        /// <summary>
        /// The measured width is truncated to an int before splitWidth is added. A width of 57.8
        /// with splitWidth 10 gives 67.
        /// </summary>
        public static int AttributedStringValueWidth(this NSTextField textField, int splitWidth = 0)
        {
            return (int)textField.AttributedStringValue.Size.Width + splitWidth;
        }

        /// <summary>
        /// Measures an arbitrary string in the field's current font only, ignoring the field's own
        /// value, color and paragraph style.
        /// </summary>
        public static nfloat AttributedStringValueWidth(this NSTextField textField, string value)
        {
            var mutableAttributedString = new NSMutableAttributedString();
            mutableAttributedString.Append(new NSAttributedString(value, textField.Font));
            nfloat width = mutableAttributedString.Size.Width;
            mutableAttributedString.Dispose();

            return width;
        }

        /// <summary>
        /// A maxWidth of 0 means "use the field's current frame width". When the measured height is
        /// zero or negative, for example for an empty value, the current frame height is returned
        /// instead.
        /// </summary>
        public static nfloat TextHeight(this NSTextField textField, nfloat maxHeight, float maxWidth = 0)
        {
            var frame = textField.Frame;
            nfloat width = maxWidth == 0 ? frame.Width : (nfloat)maxWidth;
            CGRect bounds = textField.AttributedStringValue.BoundingRectWithSize(new CGSize(width, maxHeight), NSStringDrawingOptions.UsesLineFragmentOrigin | NSStringDrawingOptions.UsesFontLeading);

            if (bounds.Height <= 0)
            {
                return frame.Height;
            }

            return bounds.Height;
        }

        public static CGRect TextBounds(this NSTextField textField, nfloat maxHeight, float maxWidth = 0)
        {
            var frame = textField.Frame;
            nfloat width = maxWidth == 0 ? frame.Width : (nfloat)maxWidth;
            CGRect bounds = textField.AttributedStringValue.BoundingRectWithSize(new CGSize(width, maxHeight), NSStringDrawingOptions.UsesLineFragmentOrigin | NSStringDrawingOptions.UsesFontLeading);

            return new CGRect(bounds.X, bounds.Y, bounds.Width, bounds.Height);
        }

        /// <summary>
        /// Measures at the given width minus splitWidth, then adds splitWidth back to the returned
        /// width. With a width of 200 and splitWidth 10, text is wrapped at 190; if it fills 150,
        /// the result is 160 wide. A width of 0 falls back to the frame width, and the last visible
        /// line is truncated to fit the height.
        /// </summary>
        public static CGRect TextBounds(this NSTextField textField, CGSize textBounds, float splitWidth = 10)
        {
            var frame = textField.Frame;
            nfloat width = textBounds.Width == 0 ? frame.Width : textBounds.Width;
            CGRect bounds = textField.AttributedStringValue.BoundingRectWithSize(new CGSize(width - splitWidth, textBounds.Height), NSStringDrawingOptions.UsesLineFragmentOrigin | NSStringDrawingOptions.UsesFontLeading | NSStringDrawingOptions.TruncatesLastVisibleLine);

            return new CGRect(bounds.X, bounds.Y, bounds.Width + splitWidth, bounds.Height);
        }

        /// <summary>
        /// An explicit tooltip always wins. Otherwise the full StringValue becomes the tooltip when
        /// the text plus 20 points of padding is wider than the field. For example, text 190 wide
        /// in a 200-wide field gives 210 &gt; 200, so it shows; otherwise the tooltip is cleared.
        /// </summary>
        public static void SetToolTip(this NSTextField textField, string toopTip = "")
        {
            if (toopTip.IsNotEmpty())
            {
                textField.ToolTip = toopTip;
            }
            else if (textField.AttributedStringValue.Size.Width + 20 > textField.Frame.Width)
            {
                textField.ToolTip = textField.StringValue;
            }
            else
            {
                textField.ToolTip = "";
            }

            textField.NeedsDisplay = true;
        }

        /// <summary>
        /// Being an extension method, this can be called on a null field, and then it returns
        /// CGRect.Empty instead of throwing.
        /// </summary>
        public static CGRect BoundingRectWithSize(this NSTextField textField, CGSize size)
        {
            if (textField == null)
            {
                return CGRect.Empty;
            }

            return textField.AttributedStringValue.BoundingRectWithSize(size, NSStringDrawingOptions.UsesLineFragmentOrigin | NSStringDrawingOptions.UsesFontLeading);
        }

        public static void SetLinkTextForeColor(this NSTextView textView, NSColor foreColor)
        {
            // LinkTextAttributes is read as an immutable dictionary, so it is copied into a
            // mutable one, changed, and assigned back for the view to pick up the new color.
            var dic = (NSMutableDictionary)textView.LinkTextAttributes.MutableCopy();
            dic.SetValueForKey(foreColor, NSStringAttributeKey.ForegroundColor);
            textView.LinkTextAttributes = dic;
        }

        /// <summary>
        /// Returns null for a row index past the end rather than asking the table for a row it does
        /// not have.
        /// </summary>
        public static NSTableRowView MakeRowView(this NSTableView tableView, nint row, bool makeIfNecessary = false)
        {
            if (row >= tableView.RowCount)
                return null;
            return tableView.GetRowView(row, makeIfNecessary);
        }

        public static void SetTextColor(this NSButton btn, NSColor textColor)
        {
            // The range is taken from the plain Title's length and then applied to the attributed
            // title. FixFontAttributeInRange repairs fonts within that range after the color
            // attribute is added.
            var range = new NSRange(0, btn.Title.Length);
            
            NSMutableAttributedString title = new NSMutableAttributedString(btn.AttributedTitle);
            title.AddAttribute(NSStringAttributeKey.ForegroundColor, textColor, range);

            title.FixFontAttributeInRange(range);
            
            btn.AttributedTitle = title;
        }
        
        /// <summary>
        /// The original Y is captured before SizeToFit so the vertical position is preserved. The
        /// width is the title width plus 25 points of padding, but never less than minSize.Width;
        /// the height is always minSize.Height. Example: a title 60 wide with minSize 100x30 gives
        /// 85 &lt; 100, so the button becomes 100x30.
        /// </summary>
        public static void FitSize(this NSButton btn, CGSize minSize, NSTextAlignment alignment = NSTextAlignment.Center, float splitWidth = 8f)
        {
            var frame = btn.Frame;
            btn.SizeToFit();
            var size = btn.AttributedTitle.Size;

            if (size.Width + 25 < minSize.Width)
            {
                btn.SetFrameSize(minSize );
            }
            else
            {
                btn.SetFrameSize(new CGSize(size.Width + 25, minSize.Height).ToInt());
            }

            // Horizontal placement is relative to the superview's frame size. Centered in a
            // 300-wide superview, a 100-wide button sits at x=100. Right and Left keep splitWidth
            // from the chosen edge, and any other alignment leaves the origin where it is.
            var pFrame = btn.Superview.Frame;

            if (alignment == NSTextAlignment.Center)
            {
                btn.SetFrameOrigin(new CGPoint((pFrame.Width - btn.Frame.Width) / 2f, frame.Y).ToInt());
            }
            else if (alignment == NSTextAlignment.Right)
            {
                btn.SetFrameOrigin(new CGPoint(pFrame.Width - btn.Frame.Width - splitWidth, frame.Y).ToInt());
            }
            else if (alignment == NSTextAlignment.Left)
            {
                btn.SetFrameOrigin(new CGPoint(splitWidth, frame.Y).ToInt());
            }

            btn.NeedsDisplay = true;
        }

        /// <summary>
        /// Same sizing rule as FitSize, but with a configurable padding and no repositioning.
        /// </summary>
        public static void FitMinSize(this NSButton btn, CGSize minSize, float minWidth = 25f)
        {
            var frame = btn.Frame;
            btn.SizeToFit();
            var size = btn.AttributedTitle.Size;

            if (size.Width + minWidth < minSize.Width)
            {
                btn.SetFrameSize(minSize);
            }
            else
            {
                btn.SetFrameSize(new CGSize(size.Width + minWidth, minSize.Height).ToInt());
            }
        }

        /// <summary>
        /// Unlike the window version, this uses a strict greater-than, so an exactly equal version
        /// string does not apply Aqua here.
        /// </summary>
        public static void UseAquaAppearnce(this NSView view)
        {
            if (Common.GetMacOSVersion(2).CompareTo("10.1306") > 0)
                view.Appearance = NSAppearance.GetAppearance(NSAppearance.NameAqua);
        }

        public static void UseDarkAppearnce(this NSView view)
        {
            if (Common.GetMacOSVersion(2).CompareTo("10.1306") >= 0)
                view.Appearance = NSAppearance.GetAppearance(NSAppearance.NameVibrantDark);
        }

        /// <summary>
        /// Iterates over a copied array so removing views from the superview does not disturb the
        /// enumeration.
        /// </summary>
        public static void ClearSubView(this NSView view)
        {
            if (view.Subviews.Length <= 0)
                return;

            var subviewSnapshot = view.Subviews.ToArray();

            foreach (NSView subView in subviewSnapshot)
            {
                subView.RemoveFromSuperview();
            }
            
            Array.Clear(subviewSnapshot, 0, subviewSnapshot.Length);
            subviewSnapshot = null;
        }
        /// <summary>
        /// Keeps direct subviews whose Identifier equals one of the given identifiers and removes
        /// the rest. When no identifiers are passed, every subview is removed.
        /// </summary>
        public static void ClearSubView(this NSView view , params string[] identifiers)
        {
            if (view.Subviews.Length <= 0)
                return;

            var subviewSnapshot = view.Subviews.ToArray();
            foreach (NSView subView in subviewSnapshot)
            {
                if (identifiers != null && identifiers.Length > 0)
                {
                    bool isFind = false;
                    foreach (var identifier in identifiers)
                    {
                        if (string.Equals(subView.Identifier, identifier))
                        {
                            isFind = true;
                            break;
                        }
                    }
                    if (!isFind)
                    {
                        subView.RemoveFromSuperview();
                    }
                }
                else
                {
                    subView.RemoveFromSuperview();
                }
            }
            Array.Clear(subviewSnapshot, 0, subviewSnapshot.Length);
            subviewSnapshot = null;
        }

        /// <summary>
        /// Each given view that has no superview is first added to this view. Then every subview
        /// that is not one of the given views is removed. For example, with subviews A, B, C and a
        /// call with B and a detached D, only B and D remain.
        /// </summary>
        public static void ClearSubView(this NSView view, params NSView[] paras)
        {
            foreach (var nsView in paras)
            {
                if (nsView.Superview == null)
                {
                    view.AddSubview(nsView);
                }
            }

            if (view.Subviews.Length <= 0)
                return;

            var subviewSnapshot = view.Subviews.ToArray();
            foreach (NSView subView in subviewSnapshot)
            {
                if (paras != null && paras.Length > 0)
                {

                    bool isFind = false;
                    foreach (var nsView in paras)
                    {
                        if (subView.Equals(nsView))
                        {
                            isFind = true;
                            break;
                        }
                    }
                    if (!isFind)
                    {
                        subView.RemoveFromSuperview();
                    }
                }
                else
                {
                    subView.RemoveFromSuperview();
                }
            }
            Array.Clear(subviewSnapshot, 0, subviewSnapshot.Length);
            subviewSnapshot = null;
        }

        /// <summary>
        /// Detaching first lets a view be moved from another parent, and appends it last among the
        /// subviews, so it draws above its siblings.
        /// </summary>
        public static void AddSubViewEx(this NSView view , NSView subView)
        {
            subView.RemoveFromSuperview();
            view.AddSubview(subView);
        }

        /// <summary>
        /// Searches only direct children, not deeper descendants, and returns the first one for
        /// which Identifier.Compare(identifier) is true. It returns null when none matches or when
        /// the view is null.
        /// </summary>
        public static NSView GetSubViewForIdentifier(this NSView view ,string identifier)
        {
            if (view == null)
                return null;

            NSView findResult = null;

            foreach (var subview in view.Subviews)
            {
                if (subview.Identifier.Compare(identifier))
                {
                    findResult = subview;
                    break;
                }
            }

            return findResult;
        }

        /// <summary>
        /// Centers within the superview's size in the superview's own coordinates. A 100x40 view in
        /// a 300x200 superview gets origin (100, 80). Nothing happens when the view has no
        /// superview.
        /// </summary>
        public static void ToCenter(this NSView view)
        {
            if (view.Superview != null)
            {
                var frame = view.Superview.Frame;
                var frame1 = view.Frame;

                view.Frame = new CGRect((frame.Width - frame1.Width) / 2f, (frame.Height - frame1.Height) / 2f, frame1.Width, frame1.Height).ToInt();
            }
        }

        public static void ToCenterX(this NSView view)
        {
            if (view.Superview != null)
            {
                var frame = view.Superview.Frame;
                var frame1 = view.Frame;

                view.Frame = new CGRect((frame.Width - frame1.Width) / 2f, frame1.Y, frame1.Width, frame1.Height).ToInt();
            }
        }

        /// <summary>
        /// 隐藏开头、相邻及末尾的分割线
        /// </summary>
        public static NSMenu ToHiddenSeparator(this NSMenu menu)
        {
            // prev tracks the last visible item that was kept, so a run of separators stays
            // anchored on its first one and the later ones are hidden. For [sep, A, sep, sep, B,
            // sep], the first separator and the third and fourth items are hidden, leaving the
            // trailing separator for the final check. Items that are already hidden are skipped
            // and never shown again.
            NSMenuItem prev = null;
            foreach (var menuItem in menu.ItemArray())    //遍历，处理开头及相邻的分割线
            {
                if (menuItem.Hidden)
                    continue;

                if (prev != null)
                {
                    if (menuItem.IsSeparatorItem && prev.IsSeparatorItem)
                    {
                        menuItem.Hidden = true;
                    }
                    else
                    {
                        prev = menuItem;
                    }
                }
                else
                {
                    if (menuItem.IsSeparatorItem)
                    {
                        menuItem.Hidden = true;
                    }
                    else
                    {
                        prev = menuItem;
                    }
                }
            }

            //处理菜单末尾的分割线
            if (prev != null && prev.IsSeparatorItem)
            {
                prev.Hidden = true;
            }

            // Returns the same menu so calls can be chained.
            return menu;
        }

        public static NSObject ItemAtRowEx(this NSOutlineView outlineView, nint rowIndex)
        {
            // -1 is the usual AppKit "no row" value, for example from SelectedRow, so it maps to
            // null along with indexes past the last row.
            if (rowIndex == -1 || rowIndex >= outlineView.RowCount)
            {
                return null;
            }

            return outlineView.ItemAtRow(rowIndex);
        }

        public static void SetParagraphStyle(this NSTextView textView, float lineSpacing, NSTextAlignment? textAlignment = null, NSLineBreakMode? lineBreakMode = null, float? headIndent = null, float? fontSize = null, bool? isThinFont = null, float? paragraphSpacing = null)
        {
            // Starts from a mutable copy of the default paragraph style. Any option left null
            // keeps the default value.
            NSMutableParagraphStyle mutableParagraphStyle = NSParagraphStyle.DefaultParagraphStyle.MutableCopy() as NSMutableParagraphStyle;
            mutableParagraphStyle.LineSpacing = lineSpacing;

            if (textAlignment != null)
            {
                mutableParagraphStyle.Alignment = textAlignment.Value;
            }

            if (lineBreakMode != null)
            {
                mutableParagraphStyle.LineBreakMode = lineBreakMode.Value;
            }

            if (headIndent != null)
            {
                mutableParagraphStyle.HeadIndent = (nfloat)headIndent.Value;
            }

            if(paragraphSpacing != null)
            {
                mutableParagraphStyle.ParagraphSpacing = (nfloat)paragraphSpacing.Value;
            }

            // The font changes only when fontSize is given; isThinFont is ignored otherwise, and a
            // null or false value selects the regular system font.
            if (fontSize != null)
            {
                if (isThinFont == true)
                {
                    textView.Font = ThemeFont.SystemFontOfSizeThin((nfloat)fontSize.Value);
                }
                else
                {
                    textView.Font = ThemeFont.SystemFontOfSize(fontSize.Value);
                }
            }


            textView.DefaultParagraphStyle = mutableParagraphStyle;
        }

        /// <summary>
        /// Recursively marks every descendant for redraw, but not the view it is called on.
        /// </summary>
        public static void NeedsDisplayAllView(this NSView view)
        {
            foreach (NSView subView in view.Subviews)
            {
                subView.NeedsDisplay = true;
                if (subView.Subviews.Length > 0)
                {
                    NeedsDisplayAllView(subView);
                }
            }
        }
    }
}
