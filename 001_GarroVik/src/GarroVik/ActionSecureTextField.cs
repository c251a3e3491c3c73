/*
 * A secure text field that reports mouse-down, key-down, key-up, text change and end of editing
 * through one Activated handler. Each call is tagged with an EventTypeEnum value and sent after
 * the base class has handled the event; calls driven by notifications pass a null event.
 */
using System;
using Foundation;
using AppKit;
using CoreGraphics;

namespace GarroVik
{
	[Register ("ActionSecureTextField")]
	public class ActionSecureTextField : NSSecureTextField
	{
		public EventHandler<tbNSEventArgs> Activated;

		public ActionSecureTextField (IntPtr handle) : base (handle)
		{
		}

		public ActionSecureTextField ()
		{
		}

		public override void MouseDown (NSEvent theEvent)
		{
			
			base.MouseDown (theEvent);
			onActivated (theEvent, EventTypeEnum.MouseDown);
		}

		public override void DidChange (NSNotification notification)
		{
			base.DidChange (notification);
			onActivated (null, EventTypeEnum.DidChange);
		}

		/// <summary>
		/// Does nothing when no handler is assigned.
		/// </summary>
		void onActivated (NSEvent theEvent, EventTypeEnum eventType)
		{
			if (Activated != null)
				Activated (this, new tbNSEventArgs (theEvent, eventType));
		}

		public override void KeyDown (NSEvent theEvent)
		{
			base.KeyDown (theEvent);
			onActivated (theEvent, EventTypeEnum.KeyDown);
		}

		public override void KeyUp (NSEvent theEvent)
		{
			base.KeyUp (theEvent);
			onActivated (theEvent, EventTypeEnum.KeyUp);
		}

		public override void DidEndEditing (NSNotification notification)
		{
			base.DidEndEditing (notification);
			onActivated (null, EventTypeEnum.EndEditing);
		}
		

		void ReleaseDesignerOutlets ()
		{
		}

	}
}
