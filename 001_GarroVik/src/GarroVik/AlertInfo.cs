/*
 * Holds the message, icons, button captions and two flags that DownloadOptionWindowController
 * reads to build its alert window; a caption left null or empty hides that button.
 */
using SeldeVia;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
    public class AlertInfo
    {
        /// <summary>
        /// Both flags start true, so the apply-to-all checkbox shows and a click closes the window
        /// unless the caller turns them off.
        /// </summary>
        public AlertInfo()
        {
            AllowCloseWindow = true;
            AllowApply = true;
        }

        public string Title { get; set; }
        public string DefaultButton { get; set; }
        public string AlternateButton { get; set; }
        public string OtherButton { get; set; }
        public string ExchangeButton { get; set; }
        public string Message { get; set; }
        public NSImage Icon { get; set; }
        public NSImage MarkIcon { get; set; }
        public bool AllowApply { get; set; }
        public bool AllowCloseWindow { get; set; }
    }
}
