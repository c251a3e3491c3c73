/*
 * A text field that finds the clicked character by keeping its own text storage, layout manager
 * and text container, built lazily from AttributedStringValue and sized to Bounds. On mouse down
 * it maps the point to a character index. It then matches that index against AttributeItems by
 * Location, or reads the storage attributes there, and raises Activated with the node or
 * attributes. Clear and resizing discard the cached objects, so the next access rebuilds them from
 * the current text and size.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;
using CoreGraphics;

namespace GarroVik
{
    [Register("LinkTextField")]
    public class LinkTextField : NSTextField
    {

        NSTrackingArea _trackingArea;
        NSTextStorage _textStorage;
        NSLayoutManager _layoutManager;
        NSTextContainer _textContainer;

        public List<AttributeNode> AttributeItems { get; set; }

        public event EventHandler<tbNSEventArgs> Activated;
        public nfloat LineFragmentPadding { get; set; } = 2;
        public LinkTextField(IntPtr handle) : base(handle)
        {
        }
        public LinkTextField() : base()
        {

        }
        public LinkTextField(EventHandler<tbNSEventArgs> activated) : base()
        {
            this.Activated = activated;
        }
        public override void AwakeFromNib()
        {
            base.AwakeFromNib();

        }

        /// <summary>
        /// Created on first read over the view's bounds; InVisibleRect keeps it matched to the
        /// visible area.
        /// </summary>
        NSTrackingArea TrackingArea
        {
            get
            {
                if (_trackingArea == null)
                {
                    _trackingArea = new NSTrackingArea(this.Bounds,
                        NSTrackingAreaOptions.InVisibleRect | NSTrackingAreaOptions.ActiveAlways | NSTrackingAreaOptions.MouseMoved | NSTrackingAreaOptions.MouseEnteredAndExited,
                        this, null);
                }
                return _trackingArea;
            }
            set
            {
                _trackingArea = value;
            }
        }

        public override void UpdateTrackingAreas()
        {
            base.UpdateTrackingAreas();

            // Removing, nulling and reading the property again replaces the area with a fresh one.
            this.RemoveTrackingArea(this.TrackingArea);
            this.TrackingArea = null;
            this.AddTrackingArea(this.TrackingArea);
        }

        public override void MouseDown(NSEvent theEvent)
        {
            // Layout is forced before querying so glyph positions exist.
            this.LayoutManager.EnsureLayoutForTextContainer(this.TextContainer);
            CGPoint mousePoint = this.ConvertPointFromView(theEvent.LocationInWindow, null);
            // The layout manager returns the nearest glyph even for points off the text, so the
            // bounding-rect check below confirms the click landed on it.
            nuint glyphIdx = this.LayoutManager.GlyphIndexForPoint(mousePoint, this.TextContainer);
            nuint charIdx = this.LayoutManager.CharacterIndexForGlyphAtIndex((nint)glyphIdx);
            var numGlyphs = this.LayoutManager.NumberOfGlyphs;
            this.LayoutManager.BoundingRectForGlyphRange(
                new NSRange((nint)glyphIdx, 1),
                this.TextContainer);

            NSRange range = new NSRange((nint)glyphIdx, 1);

            CGRect boundingRect = this.LayoutManager.BoundingRectForGlyphRange(range, this.TextContainer);

            if (boundingRect.Contains(mousePoint))
            {
                Console.WriteLine("Mouse clicked on character at index:{0}", charIdx);
            }
            else
            {
                Console.WriteLine("Mouse clicked outside any character.");
            }

            if (boundingRect.Contains(mousePoint))
            {
                if (this.AttributeItems != null)
                {
                    foreach (var node in this.AttributeItems)
                    {
                        // The end bound is exclusive, so only characters inside a node match it;
                        // the first match wins.
                        if ((int)charIdx >= node.Location && (int)charIdx < node.Location + node.Value.Length)
                        {
                            onActivated(theEvent, EventTypeEnum.TextStorageActivated, node);
                            break;
                        }
                    }
                }
                else
                {
                    // Without nodes, the attributes at the clicked character are passed on
                    // instead.
                    NSRange resultRange;
                    var attributes = this.TextStorage.GetAttributes((nint)charIdx, out resultRange);
                    if (attributes != null)
                    {
                        onActivated(theEvent, EventTypeEnum.TextStorageActivated, attributes);
                    }
                }
            }
            // The event is always forwarded to the base field after handling.
            base.MouseDown(theEvent);
        }
        public void Clear()
        {
            // Drops only the storage. The next TextStorage or LayoutManager read rebuilds it from
            // the current attributed value, so call this after changing the text.
            _textStorage?.Dispose();
            _textStorage = null;
        }
        public NSTextStorage TextStorage
        {
            get
            {
                if (_textStorage == null)
                {
                    // _textStorage is set before LayoutManager is read, so that getter's own
                    // storage check sees it and does not build a second one.
                    _textStorage = new NSTextStorage(this.AttributedStringValue);
                    _textStorage.AddLayoutManager(LayoutManager);
                }
                return _textStorage;
            }
        }
        public NSLayoutManager LayoutManager
        {
            get
            {
                if (_layoutManager == null)
                {
                    _layoutManager = new NSLayoutManager();
                    _layoutManager.AddTextContainer(this.TextContainer);
                    _layoutManager.TypesetterBehavior = NSTypesetterBehavior.LatestBehavior;
                }
                // Reading LayoutManager first also builds and attaches storage, so either entry
                // point yields a complete set.
                if (_textStorage == null)
                {
                    _textStorage = new NSTextStorage(this.AttributedStringValue);
                    _textStorage.AddLayoutManager(_layoutManager);
                }
                return _layoutManager;
            }
        }
        public NSTextContainer TextContainer
        {
            get
            {
                if (_textContainer == null)
                {
                    _textContainer = new NSTextContainer(this.Bounds.Size);
                    // Size and padding are read only when the container is created, so a later
                    // LineFragmentPadding change takes effect after a rebuild.
                    _textContainer.LineFragmentPadding = LineFragmentPadding;
                }
                return _textContainer;
            }
        }

        public override void ResizeWithOldSuperviewSize(CGSize oldSize)
        {
            base.ResizeWithOldSuperviewSize(oldSize);
            Console.WriteLine("oldSize={0},Bounds={1}", oldSize, this.Bounds);
            // All three objects are discarded so they are recreated at the new bounds on next use.
            _textContainer?.Dispose();
            _textContainer = null;
            _layoutManager?.Dispose();
            _layoutManager = null;
            _textStorage?.Dispose();
            _textStorage = null;

        }

        public override string ToolTip
        {
            // The getter always returns an empty string, while the setter still passes the value
            // to the base field.
            get => "";
            set => base.ToolTip = value;
        }

        void onActivated(NSEvent theEvent, EventTypeEnum eventType, object value)
        {
            // Exceptions from handlers are logged instead of escaping MouseDown.
            try
            {
                this.Activated?.Invoke(this, new tbNSEventArgs(theEvent, eventType)
                {
                     Value=value
                });
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "onActivated");
            }
        }
    }

    /// <summary>
    /// Carries a read-only Uri for a document-completed event.
    /// </summary>
    public class WebBrowserDocumentCompletedEventArgs : EventArgs
    {
        private Uri url;

        public WebBrowserDocumentCompletedEventArgs(Uri url)
        {
            this.url = url;
        }

        public Uri Url
        {
            get { return this.url; }
        }
    }
}
