/*
 * Event arguments that pair a Contact with an NSView, both exposed as plain settable properties
 * without any checks.
 */
using System;
using AppKit;

namespace GarroVik
{
    public class LoadContactPictureArgs : EventArgs
    {        
        Contact _contact;
        NSView _displayView;

        public Contact Contact{
            get{ return _contact; }
            set{ _contact = value; }
        }

        public NSView DisplayView{
            get{ return _displayView; }
            set{ _displayView = value; }
        }

    }
}
