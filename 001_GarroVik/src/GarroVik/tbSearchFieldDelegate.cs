/*
 * Turns the search field's insertNewline: command, sent on Return, into an InsertNewLine event
 * with the control as sender.
 */
using System;
using Foundation;
using AppKit;
using ObjCRuntime;

namespace GarroVik
{
    public class tbSearchFieldDelegate : NSSearchFieldDelegate
    {
        public event EventHandler InsertNewLine;

        public tbSearchFieldDelegate()
        {
        }

        public override bool DoCommandBySelector(NSControl control, NSTextView textView, Selector commandSelector)
        {
            if (commandSelector.Name.Compare("insertNewline:"))
            {
                if(InsertNewLine != null)
                {
                    InsertNewLine(control, EventArgs.Empty);
                }

                // True marks the command handled so the field skips its default action, and false
                // keeps default handling.
                return true;
            }

            return false;
        }
    }
}
