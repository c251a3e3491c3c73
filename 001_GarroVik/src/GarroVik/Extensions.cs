/*
 * Extension helpers for rectangle orientation, file-name filtering, text styling, and a small tag
 * markup used to style text. ToAttributeItems, and ToLinkNodes, which has the same body, split a
 * string like "a <bold>b</bold>" into AttributeNode items. Each item gets a Location, its offset
 * in the plain text that ToValue joins back. CreateAttributes writes that plain text into a text
 * field or view, then applies fonts, links, cursors and image attachments over each node's range.
 * ClearAttributes removes those attributes again using the same ranges.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using CoreGraphics;
using Foundation;
using Newtonsoft.Json;
using ObjCRuntime;

namespace GarroVik
{
    public static class Extensions
    {
        //判断字符是否是JSON。
        public static bool IsJson(this string value)
        {
            // Only JsonReaderException maps to false; any other exception from the parser
            // propagates to the caller.
            try
            {
                JsonConvert.DeserializeObject(value);
                return true;
            }
            catch (JsonReaderException)
            {
                return false;
            }
        }
        /// <summary>
        /// 判断图像是否纵向显示的(高大于宽)
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static bool IsVertical(this CGRect rect)
        {
            // A square is vertical neither here nor in IsHorizontal.
            return rect.Height > rect.Width;
        }
        /// <summary>
        /// 判断图像是否纵向显示的(高大于宽)
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static bool IsVertical(this CGSize st)
        {
            return st.Height > st.Width;
        }
        /// <summary>
        /// 对象边框是否比目标小。
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static bool IsLess(this CGRect obj, CGRect dst)
        {
            // Both sides must be strictly smaller: 100x50 against 100x80 is false because the
            // widths are equal.
            if (obj.Width < dst.Width && obj.Height < dst.Height)
            {
                return true;
            }
            return false;
        }
        public static CGRectDirectoryEnum Direction(this CGRect rect)
        {
            // Ties go to Horizontal, so a 50x50 rect is Horizontal here even though IsHorizontal
            // returns false for it.
            if (rect.Height > rect.Width)
                return CGRectDirectoryEnum.Vertical;
            else
                return CGRectDirectoryEnum.Horizontal;
        }
        /// <summary>
        /// 尺寸方向
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static CGRectDirectoryEnum Direction(this CGSize rect)
        {
            // Same tie rule as the CGRect overload: equal sides give Horizontal.
            if (rect.Height > rect.Width)
                return CGRectDirectoryEnum.Vertical;
            else
                return CGRectDirectoryEnum.Horizontal;
        }
        ///<summary>
        ///判断尺寸是否反(比如以前是纵向，现在反了)
        ///</summary>
        public static bool IsReverse(this CGRect srcRect, CGRect objRect)
        {
            // Only sizes are compared, not origins; a square compared with an equal square counts
            // as reversed.
            if (srcRect.Width == objRect.Height && srcRect.Height == objRect.Width)
                return true;
            return false;
        }
        /// <summary>
        /// 如果是横向图像，转成纵向图像
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static CGRect ToVertical(this CGRect rect)
        {
            // Swaps the sides and keeps the origin, so 200x100 at (10,20) becomes 100x200 at
            // (10,20); square and vertical rects come back unchanged.
            if (rect.Width > rect.Height)
            {
                return new CGRect(rect.X, rect.Y, rect.Height, rect.Width);
            }
            return rect;
        }
        /// <summary>
        /// 判断图像是否横向显示的(高小于宽)
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static bool IsHorizontal(this CGRect rect)
        {
            return rect.Width > rect.Height;
        }
        /// <summary>
        /// 判断图像是否横向显示的(高小于宽)
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static bool IsHorizontal(this CGSize rect)
        {
            return rect.Width > rect.Height;
        }

        /// <summary>
        /// 如果是纵向图像，转成横向图像
        /// </summary>
        /// <param name="rect"></param>
        /// <returns></returns>
        public static CGRect ToHorizontal(this CGRect rect)
        {
            // Mirror of ToVertical: 100x200 becomes 200x100 at the same origin.
            if (rect.Height > rect.Width)
            {
                return new CGRect(rect.X, rect.Y, rect.Height, rect.Width);
            }
            return rect;
        }

        public static String[] Filter(this String[] values)
        {
            // Only the last path segment is tested, so "/a/.git/x.txt" is kept while "/a/.hidden"
            // and "/a/$tmp" are dropped.
            return values.Where(aa => !System.IO.Path.GetFileName(aa).StartsWith(".", StringComparison.OrdinalIgnoreCase) && !System.IO.Path.GetFileName(aa).StartsWith("$", StringComparison.OrdinalIgnoreCase)).ToArray();
        }
        public static void MakeFirstResponderEx(this NSWindow window, NSView responderView)
        {
            // A null window makes this a no-op instead of throwing.
            if (window != null)
                window.MakeFirstResponder(responderView);
        }

        public static void SetTextViewLinkStyle(this NSTextView textView, EventHandler customLinkAction)
        {
            TBTextViewDelegate textViewDelegate = new TBTextViewDelegate(textView, false);
            textView.Value = "";
            if (customLinkAction != null)
            {
                textViewDelegate.CustomLinkAction -= customLinkAction;
                textViewDelegate.CustomLinkAction += customLinkAction; //设置点击事件
            }
            textView.Font = ThemeFont.SystemFontRegular;
            textView.TextColor = ThemeColor.GrayTextColor;
            textView.BackgroundColor = ThemeColor.BackgroundColor;
            textView.SetLinkTextForeColor(ThemeColor.LinkUrlColor);
            NSMutableParagraphStyle mutableParagraph = NSParagraphStyle.DefaultParagraphStyle.MutableCopy() as NSMutableParagraphStyle;
            // Equal minimum and maximum line heights pin every line to 25 points whatever the font
            // size, with each line centered.
            mutableParagraph.LineSpacing = 0;
            mutableParagraph.MinimumLineHeight = 25;
            mutableParagraph.MaximumLineHeight = 25;
            mutableParagraph.Alignment = NSTextAlignment.Center;
            textView.DefaultParagraphStyle = mutableParagraph;
        }


        /// <summary>
        /// Concatenates node values in list order; an empty list yields "". Gives the same result
        /// as ToValue.
        /// </summary>
        public static string ToJoin(this List<AttributeNode> nodes)
        {
            string str = "";
            foreach (var node in nodes)
            {
                str += node.Value;
            }
            return str;
        }
        /// <summary>
        /// 解析属性
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static List<AttributeNode> ToLinkNodes(this string text)
        {
            // Each "<key>value</key>" pair becomes a keyed node and other text becomes plain
            // nodes, with text consumed from the front after each tag. Example "Click
            // <link>here</link> now": '<' at 6 adds plain "Click ", key "link" spans 7..10, the
            // first "</" is at 16 and its name matches, so value "here" is added and text becomes
            // " now", the last plain node.
            int pos = -1;
            int nextPos = -1;
            int linkLocation = 0;
            List<AttributeNode> items = new List<AttributeNode>();
            pos = text.IndexOf("<", StringComparison.OrdinalIgnoreCase);

            if (pos != -1)
            {
                while (pos != -1)
                {
                    if (pos > 0)
                    {
                        items.Add(new AttributeNode(text.Substring(0, pos)));
                    }
                    nextPos = text.IndexOf(">", pos, StringComparison.OrdinalIgnoreCase);
                    if (nextPos != -1)
                    {
                        var key = text.Substring(pos + 1, nextPos - pos - 1).Trim();
                        //数据
                        var value = "";
                        int linkEndPos = -1;
                        int linkEndPosEnd = -1;
                        bool matched = false;

                        // Only the first "</" after the opening tag is examined, so tags cannot
                        // nest; if its name does not Compare equal to key, the opening tag is kept
                        // as literal text.
                        linkEndPos = text.IndexOf("</", nextPos, StringComparison.OrdinalIgnoreCase);
                        if (linkEndPos >= 0)
                        {
                            linkEndPosEnd = text.IndexOf(">", linkEndPos + 2, StringComparison.OrdinalIgnoreCase);
                            if (linkEndPosEnd >= 0 && text.Substring(linkEndPos + 2, linkEndPosEnd - linkEndPos - 2).Trim().Compare(key))
                            {
                                pos = nextPos + 1;
                                nextPos = linkEndPos;
                                value = text.Substring(pos, nextPos - pos);

                                items.Add(new AttributeNode(key, value, linkLocation));
                                //移除链接字符
                                text = text.Substring(linkEndPosEnd + 1);
                                matched = true;
                            }
                        }
                        if (!matched)
                        {
                            // For an unmatched tag such as "a <b> c", the literal "<b>" becomes a
                            // plain node and parsing resumes after it.
                            items.Add(new AttributeNode(text.Substring(pos, nextPos - pos + 1)));
                            text = text.Substring(nextPos + 1);
                        }


                    }
                    else
                    {
                        items.Add(new AttributeNode(text));
                        break;
                    }
                    // After a tag, the remaining text either holds another '<' to process or, when
                    // non-empty, is added whole as the final plain node.
                    pos = text.IndexOf("<", StringComparison.OrdinalIgnoreCase);
                    if (text.IsNotEmpty() && pos == -1)
                    {
                        items.Add(new AttributeNode(text));
                    }
                    if (pos == -1)
                    {
                        break;
                    }
                }
            }
            else
            {
                items.Add(new AttributeNode(text));
            }

            var location = "";

            // Locations are running sums of the preceding values, that is offsets into the ToValue
            // string: 0, 6 and 10 for the example above.
            foreach (var item in items)
            {
                item.Location = location.Length;
                location += item.Value;
            }
            return items;
        }

        /// <summary>
        /// Same parser as ToLinkNodes, line for line; both CreateAttributes overloads call this
        /// one.
        /// </summary>
        public static List<AttributeNode> ToAttributeItems(this string text)
        {
            int pos = -1;
            int nextPos = -1;
            int linkLocation = 0;
            List<AttributeNode> items = new List<AttributeNode>();
            pos = text.IndexOf("<", StringComparison.OrdinalIgnoreCase);

            if (pos != -1)
            {
                while (pos != -1)
                {
                    if (pos > 0)
                    {
                        items.Add(new AttributeNode(text.Substring(0, pos)));
                    }
                    nextPos = text.IndexOf(">", pos, StringComparison.OrdinalIgnoreCase);
                    if (nextPos != -1)
                    {
                        var key = text.Substring(pos + 1, nextPos - pos - 1).Trim();
                        //数据
                        var value = "";
                        int linkEndPos = -1;
                        int linkEndPosEnd = -1;
                        bool matched = false;

                        linkEndPos = text.IndexOf("</", nextPos, StringComparison.OrdinalIgnoreCase);
                        if (linkEndPos >= 0)
                        {
                            linkEndPosEnd = text.IndexOf(">", linkEndPos + 2, StringComparison.OrdinalIgnoreCase);
                            if (linkEndPosEnd >= 0 && text.Substring(linkEndPos + 2, linkEndPosEnd - linkEndPos - 2).Trim().Compare(key))
                            {
                                pos = nextPos + 1;
                                nextPos = linkEndPos;
                                value = text.Substring(pos, nextPos - pos);

                                items.Add(new AttributeNode(key, value, linkLocation));
                                //移除链接字符
                                text = text.Substring(linkEndPosEnd + 1);
                                matched = true;
                            }
                        }
                        if (!matched)
                        {
                            items.Add(new AttributeNode(text.Substring(pos, nextPos - pos + 1)));
                            text = text.Substring(nextPos + 1);
                        }


                    }
                    else
                    {
                        items.Add(new AttributeNode(text));
                        break;
                    }
                    pos = text.IndexOf("<", StringComparison.OrdinalIgnoreCase);
                    if (text.IsNotEmpty() && pos == -1)
                    {
                        items.Add(new AttributeNode(text));
                    }
                    if (pos == -1)
                    {
                        break;
                    }
                }
            }
            else
            {
                items.Add(new AttributeNode(text));
            }

            var location = "";

            foreach (var item in items)
            {
                item.Location = location.Length;
                location += item.Value;
            }
            return items;
        }

        public static string ToValue(this List<AttributeNode> nodes)
        {
            string str = "";
            foreach (var node in nodes)
            {
                str += node.Value;
            }
            return str;
        }

        public static void ClearAttributes(this NSTextView textView, List<AttributeNode> nodes)
        {

            // With no nodes given, falls back to the nodes kept by a TBTextViewDelegate set as the
            // view's delegate. If none are found, nothing is removed and the text is left as is.
            if (nodes == null)
            {
                if (textView.Delegate is TBTextViewDelegate del)
                {
                    nodes = del.AttributeNodes;
                }
            }
            if (nodes == null)
                return;
            foreach (var node in nodes)
            {
                // Ranges come from each node's Location and Value length, so they line up only
                // with text written from the same nodes.
                if (node.Key.Compare("bold") || node.Key.Compare("italic") || node.Key.Compare("italicbold") || node.Key.Compare("bolditalic"))
                {
                    textView.TextStorage.RemoveAttribute(NSAttributedString.FontAttributeName, new NSRange((nint)node.Location, (nint)node.Value.Length));
                }
                else if (node.Key.Compare("image_cell"))
                {
                    // An image attachment occupies a single character, hence the length of 1.
                    textView.TextStorage.RemoveAttribute(NSAttributedString.AttachmentAttributeName, new NSRange((nint)node.Location, 1));
                }
                else
                {
                    // Every other key has its link attribute removed over the node's range.
                    textView.TextStorage.RemoveAttribute(NSAttributedString.LinkAttributeName, new NSRange((nint)node.Location, (nint)node.Value.Length));
                }
            }
            textView.Value = "";
        }

        public static NSTextAttachment ToImageAttachment(this string imageFile, string hoverImageFile, float topAdjust)
        {
            // The hover image is optional; the normal image is kept too so the cell holds both
            // states.
            var image = new NSImage(ResourcesHelper.GetImageFile(imageFile, true));
            if (image != null && image.IsValid)
            {
                // topAdjust becomes the cell's baseline offset, shifting the image vertically
                // against the text line.
                var imageCell = new NSTextAttachmentCellEx(new CGPoint(0, topAdjust))
                {
                    Image = image
                };
                if (hoverImageFile.IsNotEmpty())
                {
                    imageCell.HoverImage = NSImage_Extension.LocalImage(hoverImageFile);
                }
                imageCell.NormalImage = image;
                imageCell.CellSizeForBounds(new CGRect(CGPoint.Empty, image.Size));
                return new NSTextAttachment()
                {
                    AttachmentCell = imageCell,
                };
            }
            // Returns null when the file does not load as a valid image, and callers then skip the
            // attachment.
            return null;
        }

        /// <summary>
        /// 创建属性文本
        /// </summary>
        /// <param name="textField"></param>
        /// <param name="value">正文</param>
        /// <param name="imageAttachmentAdjust">图片Y偏移值</param>
        /// <returns>属性元素</returns>
        public static List<AttributeNode> CreateAttributes(this NSTextField textField, string value,
            string[] imagePaths = null, string fontName = "", float fontSize = 0, float imageAttachmentAdjust = 0,
            NSColor textColor = null, NSFont textFont = null
            )
        {
            // Parsing comes first so the field receives the tag-free text; node Locations index
            // into that text.
            var items = value.ToAttributeItems();
            var nsFont = textField.Font;
            // An empty fontName, or a fontSize of zero or less, falls back to the field's current
            // font.
            string tfn = fontName.IsEmpty() ? nsFont.FamilyName : fontName;
            nfloat tfz = fontSize <= 0 ? nsFont.PointSize : (nfloat)fontSize;

            textField.StringValue = items.ToValue();

            // Starts from a copy of the field's attributed value with one base font over the whole
            // range; textFont, when given, takes precedence over fontName and fontSize.
            NSMutableAttributedString mutAttrString = new NSMutableAttributedString(textField.AttributedStringValue);
            NSRange range = new NSRange(0, mutAttrString.Length);

            if (textFont != null)
                mutAttrString.AddAttribute(NSStringAttributeKey.Font, textFont, range);
            else
                mutAttrString.AddAttribute(NSStringAttributeKey.Font, ThemeFont.FontOfSize(tfn, tfz), range);

            if (textColor != null)
                mutAttrString.AddAttribute(NSStringAttributeKey.ForegroundColor, textColor, range);

            int insertedCount = 0;
            foreach (var item in items)
            {
                // Nodes without a key keep only the base styling.
                if (item.Key.IsEmpty()) continue;
                // A node's own FontName and a positive FontSize override the defaults.
                var fn = item.FontName.IsNotEmpty() ? item.FontName : tfn;
                nfloat fz = item.FontSize > 0 ? (nfloat)item.FontSize : tfz;
                // Inserting an attachment character shifts later text by one, so the range is
                // offset by the number of attachments inserted so far.
                var rg = new NSRange(item.Location + insertedCount, item.Value.Length);
                if (item.Key.Compare("bold"))
                    mutAttrString.AddAttribute(NSStringAttributeKey.Font, ThemeFont.BoldFontOfSize(fn, fz), rg);
                else if (item.Key.Compare("italic"))
                    mutAttrString.AddAttribute(NSStringAttributeKey.Font, ThemeFont.ItalicFontOfSize(fn, fz), rg);
                else if (item.Key.Compare("italicbold") || item.Key.Compare("bolditalic"))
                    mutAttrString.AddAttribute(NSStringAttributeKey.Font, ThemeFont.ItalicBoldFontOfSize(fn, fz), rg);
                else if (item.Key.Compare("image_cell") && imagePaths != null)
                {
                    // The node value is an index into imagePaths. An entry like
                    // "a.png|a_hover.png" gives normal and hover images; an entry without '|' uses
                    // the same path for both. Indexes at or beyond the array length are skipped.
                    int index = item.Value.ToInt32();
                    if (index < imagePaths.Length)
                    {
                        var paths = imagePaths[index].Split('|');
                        // An adjust of zero uses the field font's descender as the vertical
                        // offset.
                        float imgadt = imageAttachmentAdjust == 0 ? (float)textField.Font.Descender : imageAttachmentAdjust;
                        var att = paths[0].ToImageAttachment(paths[paths.Length - 1], imgadt);
                        if (att != null)
                        {
                            var at = NSAttributedString.FromAttachment(att);
                            // The attachment character goes in front of the node's text.
                            mutAttrString.Insert(at, item.Location + insertedCount);
                            insertedCount++;
                            item.AttachmentCell = att;
                        }
                    }
                }
                else if (item.Key.Compare("cursor"))
                {
                    // Cursor nodes get the node's own color or the theme link color, plus a
                    // pointing-hand cursor.
                    mutAttrString.AddAttribute(NSStringAttributeKey.ForegroundColor, item.TextColor ?? ThemeColor.LinkUrlColor, rg);
                    mutAttrString.AddAttribute(NSStringAttributeKey.Cursor, NSCursor.PointingHandCursor, rg);
                }
                else if (item.Key.Compare("link") || item.Key.Compare("underline"))
                {
                    if (item.Key.Compare("link"))
                        mutAttrString.AddAttribute(NSStringAttributeKey.Link, new NSString(""), rg);

                    if (item.TextColor != null)
                        mutAttrString.AddAttribute(NSStringAttributeKey.ForegroundColor, item.TextColor, rg);
                    else if (textColor != null)
                        mutAttrString.AddAttribute(NSStringAttributeKey.ForegroundColor, textColor, rg);

                    mutAttrString.AddAttribute(NSStringAttributeKey.UnderlineStyle, NSNumber.FromInt16((short)NSUnderlineStyle.Single), rg);
                }
                // The node's style flags run after the key styling and override its font. Bold
                // plus italic comes first, then bold, italic, and thin, which uses the system font
                // at the node size.
                if (item.IsBold && item.IsItalic)
                {
                    mutAttrString.AddAttribute(NSStringAttributeKey.Font, ThemeFont.ItalicBoldFontOfSize(fn, fz), rg);
                }
                else if (item.IsBold)
                {
                    mutAttrString.AddAttribute(NSStringAttributeKey.Font, ThemeFont.BoldFontOfSize(fn, fz), rg);
                }
                else if (item.IsItalic)
                {
                    mutAttrString.AddAttribute(NSStringAttributeKey.Font, ThemeFont.ItalicFontOfSize(fn, fz), rg);
                }
                else if (item.IsThin)
                {
                    mutAttrString.AddAttribute(NSStringAttributeKey.Font, ThemeFont.SystemFontOfSize((float)fz), rg);
                }
            }
            textField.AllowsEditingTextAttributes = true;
            textField.AttributedStringValue = mutAttrString;
            // The parsed nodes are returned so callers can map text positions back to them.
            return items;
        }

        public static List<AttributeNode> CreateAttributes(this NSTextView textView, string value)
        {
            var items = value.ToAttributeItems();
            var nsFont = textView.Font;

            // Link and font attributes are stripped from the old text before it is replaced.
            if (textView.Value.Length > 0)
            {
                textView.TextStorage.RemoveAttribute(NSAttributedString.LinkAttributeName, new NSRange(0, textView.Value.Length));
                textView.TextStorage.RemoveAttribute(NSAttributedString.FontAttributeName, new NSRange(0, textView.Value.Length));
            }

            textView.Value = items.ToValue();
            // Resets the cursor to an arrow over all of the new text.
            textView.TextStorage.AddAttribute(NSStringAttributeKey.Cursor, NSCursor.ArrowCursor, new NSRange(0, textView.Value.Length));

            foreach (var item in items)
            {
                if (item.Key.IsEmpty()) continue;
                var rg = new NSRange(item.Location, item.Value.Length);
                // The link test runs first, via ContainsEx against "link". A matching key gets a
                // link whose target is the node's own visible text and never receives a bold or
                // italic font here.
                if (item.Key.ContainsEx("link", false))
                {
                    textView.TextStorage.AddAttribute(NSStringAttributeKey.Link, new NSString(item.Value), rg);
                }
                else if (item.Key.Compare("bold"))
                    textView.TextStorage.AddAttribute(NSStringAttributeKey.Font, ThemeFont.BoldFontOfSize(nsFont.FamilyName, nsFont.PointSize), rg);
                else if (item.Key.Compare("italic"))
                    textView.TextStorage.AddAttribute(NSStringAttributeKey.Font, ThemeFont.ItalicFontOfSize(nsFont.FamilyName, nsFont.PointSize), rg);
                else if (item.Key.Compare("italicbold") || item.Key.Compare("bolditalic"))
                    textView.TextStorage.AddAttribute(NSStringAttributeKey.Font, ThemeFont.ItalicBoldFontOfSize(nsFont.FamilyName, nsFont.PointSize), rg);
            }
            return items;
        }
        /// <summary>
        /// 是目标文件过滤。
        /// </summary>
        /// <param name="fileNode"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static bool IsEquals(this AirFileNode fileNode, string name)
        {
            // A null node gives false instead of throwing.
            return fileNode != null && fileNode.Name.Compare(name);
        }
        public static void StartAnimations(this tbButton btn)
        {
            // The image is cleared and the animation started only when none is running, so
            // repeated calls do not restart it.
            if (!btn.IsAnimation)
            {
                btn.Image = null;
                btn.StartAnimation();
            }
        }
        public static void StopAnimations(this tbButton btn, NSImage image)
        {
            // Restores the given image as the animation stops.
            btn.Image = image;
            btn.StopAnimation();
        }

        /// <summary>
        /// 当isVertical为true，不是纵向矩形时，宽高对调。
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="isVertical">纵向布局</param>
        /// <returns></returns>
        public static CGSize TurnTo(this CGRect rect, bool isVertical)
        {
            // Only swaps toward vertical: 300x200 with true gives 200x300. With false, or for a
            // rect already vertical or square, the size is returned unchanged.
            if (isVertical && rect.Width > rect.Height)
            {
                return new CGSize(rect.Height, rect.Width);
            }
            return rect.Size;
        }
    }
}
