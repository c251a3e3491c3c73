/*
 * Acts as an NSTextView's delegate and turns its callbacks into the events and flags set by the
 * owner. Newline and line-break commands raise InsertNewLine and are reported as handled. Link
 * clicks raise CustomLinkAction, passing either the matching AttributeNode or the raw link object.
 * Each text change raises TxtDidChange unless a typing-attribute change came just before it. The
 * flag _isChangeTyping holds that state: DidChangeTypingAttributes sets it and the next
 * TextDidChange clears it.
 */
using System;
using System.Collections.Generic;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using Serilog;

namespace GarroVik
{
    public class TBTextViewDelegate : NSTextViewDelegate
    {
        public GetCustomeMenusHandler GetCustomeMenus;

        public event EventHandler CustomLinkAction;
        public event EventHandler TxtDidChange;
        public event EventHandler<string> InsertNewLine;

        public bool AllowsNotReturn { get; set; }
        public bool DisableEscComplete { get; set; }

        public List<AttributeNode> AttributeNodes { get; set; }
        public bool AllowsChangeSelection { get; set; } = true;
		/// <summary>
		/// Set by DidChangeTypingAttributes and cleared by the next TextDidChange, so that one
		/// change notification is skipped.
		/// </summary>
		private bool _isChangeTyping;

        public TBTextViewDelegate(NSTextView textView, bool allowsChangeSelection)
		{
			// Each constructor makes this object the view's delegate, so creating it is enough to
			// wire it up.
			textView.Delegate = this;
			AllowsChangeSelection = allowsChangeSelection;
		}

		public TBTextViewDelegate(NSTextView textView, EventHandler txtDidChange)
		{
			textView.Delegate = this;
			TxtDidChange = txtDidChange;
		}

        public override bool DoCommandBySelector(NSTextView textView, Selector commandSelector)
        {
            switch (commandSelector.Name)
            {
                // Returning false lets the text view run its own handling for the command.
                case "complete:":
                    return false;
                case "insertNewline:":
                case "insertLineBreak:":
                    // The handler is copied to a local first, so the null check and the call both
                    // use the same delegate.
                    var insertNewLine = InsertNewLine;
                    insertNewLine?.Invoke(textView, commandSelector.Name);
                    return true;
                case "cancelOperation:":
                    // When DisableEscComplete is true, Esc counts as handled and the text view's
                    // default cancel handling is skipped.
                    return DisableEscComplete;
            }
            return false;
        }

        public override void DidChangeTypingAttributes(NSNotification notification)
        {
            // When AllowsNotReturn is true the flag is never set, so every text change reaches
            // TxtDidChange.
            if (!AllowsNotReturn)
                _isChangeTyping = true;
        }

        public override void TextDidChange(NSNotification notification)
        {
            try
            {
                if (notification.Object is NSTextView editView)
                {
                    var currentEvent = editView.Window.CurrentEvent();
                    if (!_isChangeTyping)
                    {
                        // The sender is the window's current event, not the text view.
                        TxtDidChange?.Invoke(currentEvent, EventArgs.Empty);
                    }
                    else
                    {
                        _isChangeTyping = false;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "tbTextView.TBTextViewDelegate.TextDidChange");
            }
        }

        public override bool LinkClicked(NSTextView textView, NSObject link, nuint charIndex)
		{
            if (CustomLinkAction != null)
            {
                if (AttributeNodes != null && AttributeNodes.Count > 0)
                {
                    foreach (var node in AttributeNodes)
                    {
                        // A node matches when charIndex lies in [Location, Location +
                        // Value.Length). For example, Location 5 with Value "abc" covers indices 5
                        // to 7. Only the first match fires, and if none matches nothing is raised,
                        // though the click is still reported as handled.
                        if (node.Key.IsNotEmpty() && (int)charIndex >= node.Location &&
                         (int)charIndex < node.Location + node.Value.Length)
                        {
                            CustomLinkAction.Invoke(node, EventArgs.Empty);
                            break;
                        }
                    }
                }
                else
                {
                    // With no nodes, the handler gets the link object that the text view supplied.
                    CustomLinkAction.Invoke(link, EventArgs.Empty);
                }
                return true;
            }
			return false;
        }

        public override NSMenu MenuForEvent(NSTextView view, NSMenu menu, NSEvent theEvent, nuint charIndex)
        {
            // Returning null suppresses the context menu whenever link handling is wired.
            if (CustomLinkAction == null)
                return menu;
            return null;
        }
    }
}
