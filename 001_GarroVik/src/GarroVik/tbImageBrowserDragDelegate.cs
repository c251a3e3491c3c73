using System.Collections.Generic;
using AppKit;
using Foundation;
using ImageKit;

namespace GarroVik
{
    /// <summary>
    /// The photo browser's drop target: files dragged in from Finder are handed to the screen as
    /// paths (the screen uploads them).
    /// </summary>
    public class tbImageBrowserDragDelegate : NSObject
    {
        readonly IKImageBrowserView _browser;
        readonly DragDelegateForImageBrowser _dragFiles;

        public tbImageBrowserDragDelegate(IKImageBrowserView browser, DragDelegateForImageBrowser dragFiles)
        {
            _browser = browser;
            _dragFiles = dragFiles;
        }

        [Export("draggingEntered:")]
        public NSDragOperation DraggingEntered(NSDraggingInfo sender)
        {
            return NSDragOperation.Copy;
        }

        [Export("performDragOperation:")]
        public bool PerformDragOperation(NSDraggingInfo sender)
        {
            var paths = new List<string>();
            foreach (var pasteboardItem in sender.DraggingPasteboard.PasteboardItems)
            {
                var url = pasteboardItem.GetStringForType("public.file-url");
                if (url.IsNotEmpty())
                {
                    paths.Add(NSUrl.FromString(url).Path);
                }
            }
            _dragFiles?.Invoke(_browser, paths);
            return paths.Count > 0;
        }
    }
}
