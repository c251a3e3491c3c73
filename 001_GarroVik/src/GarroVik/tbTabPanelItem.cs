using System;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
    /// <summary>
    /// One tab of a tbTabPanel: its title, key and panel view, and the layout and mouse state that
    /// the panel computes and draws from.
    /// </summary>
    public class tbTabPanelItem
    {
        /// <summary>
        /// Raised when the close button's hover or pressed state changes, so the panel repaints it.
        /// </summary>
        public event EventHandler NeedsDisplay;

        public string Text { get; set; }
        public string Key { get; set; }
        public string SecondKey { get; set; }
        public bool AllowsClose { get; set; }
        public bool IsFocus { get; set; }

        /// <summary>
        /// The panel shown below the header while this tab is focused.
        /// </summary>
        public NSView View { get; set; }

        /// <summary>
        /// The controller of View, when the tab's owner needs it on selection.
        /// </summary>
        public NSViewController Controller { get; set; }

        public CGRect TabRect { get; set; }
        public CGRect VisibleRect { get; set; }
        public CGRect TitleRect { get; set; }
        public CGRect CloseRect { get; set; }

        public bool MouseEnter { get; set; }
        public bool MouseDown { get; set; }

        bool _mouseInCloseButton;
        public bool MouseInCloseButton
        {
            get { return _mouseInCloseButton; }
            set
            {
                if (_mouseInCloseButton != value)
                {
                    _mouseInCloseButton = value;
                    NeedsDisplay?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        bool _mouseDownCloseButton;
        public bool MouseDownCloseButton
        {
            get { return _mouseDownCloseButton; }
            set
            {
                if (_mouseDownCloseButton != value)
                {
                    _mouseDownCloseButton = value;
                    NeedsDisplay?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// The mouse left the tab: it is no longer hovered, and its close button neither.
        /// </summary>
        public void MouseExited()
        {
            MouseEnter = false;
            MouseInCloseButton = false;
        }
    }
}
