/*
 * Passes WebKit UI callbacks on to the ChatWebView it was built with. Whether a new window opens
 * and whether a context menu appears depend on that owner's AllowNewWindows and
 * IsWebViewContextMenuEnabled flags. New views are built by whatever handlers are subscribed
 * through the internal CreateWebViewWithRequestHandler event.
 */
using System;
using System.Collections.Generic;
using Foundation;
using AppKit;
using WebKit;
using System.Drawing;
using quameVik.CoreFoundation;
using System.Threading;

namespace GarroVik
{
    public class ChatWebUIDelegate : WebUIDelegate
    {
        private CreateWebViewFromRequest createWebViewWithRequestHandler = null;
        private ChatWebView _owner;

        internal event CreateWebViewFromRequest CreateWebViewWithRequestHandler
        {
            // Lock-free subscribe: combine with the value last read, then swap it in only if the
            // field still holds that value; if another thread changed it meanwhile,
            // CompareExchange returns the newer delegate and the loop retries with it.
            add
            {
                CreateWebViewFromRequest handler2;
                CreateWebViewFromRequest handler = createWebViewWithRequestHandler;
                do
                {
                    handler2 = handler;
                    handler = Interlocked.CompareExchange(ref createWebViewWithRequestHandler, (CreateWebViewFromRequest)Delegate.Combine(handler2, value), handler);
                }
                while (handler != handler2);              
            }
            // Same compare-and-retry loop as add, using Delegate.Remove so a concurrent subscribe
            // or unsubscribe is not lost.
            remove
            {
                CreateWebViewFromRequest handler2;
                CreateWebViewFromRequest handler = createWebViewWithRequestHandler;
                do
                {
                    handler2 = handler;
                    handler = Interlocked.CompareExchange(ref createWebViewWithRequestHandler, (CreateWebViewFromRequest)Delegate.Remove(handler2, value), handler);
                }
                while (handler != handler2);
            }
        }

        public ChatWebUIDelegate(ChatWebView webView)
        {
            _owner = webView;

        }

        /// <summary>
        /// Returns null, so no view is made, when the owner disallows new windows; otherwise it
        /// returns the subscribed handler's view, and with several subscribers a multicast delegate
        /// yields the last one's result.
        /// </summary>
        public WebView CreateChatWebViewWithRequest(WebView sender, NSUrlRequest request)
        {
            if (_owner.AllowNewWindows)
            {
                WebView view = null;
                view = createWebViewWithRequestHandler(sender, request);
                return view;
            }
            return null;
        }        

        /// <summary>
        /// When the owner disables the menu, this returns null instead of WebKit's default items;
        /// otherwise the defaults pass through unchanged.
        /// </summary>
        public override NSMenuItem[] UIGetContextMenuItems(WebView sender, NSDictionary forElement, NSMenuItem[] defaultMenuItems)
        {
            if ( !_owner.IsWebViewContextMenuEnabled)
            {
                return null;
            }        

            return defaultMenuItems;
        }

        public override void UIWillPerformDragDestination(WebView webView, WebDragDestinationAction action, NSDraggingInfo draggingInfo)
        {           
            if (_owner != null && draggingInfo.DraggingPasteboard != null)
            {
                
            }            
        }

        public override void UIWillPerformDragSource(WebView webView, WebDragSourceAction action, PointF sourcePoint, NSPasteboard pasteboard)
        {  
            if (_owner != null && pasteboard != null)
            {
               
            }            
        }
    }
}
