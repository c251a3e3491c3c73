/*
 * Wraps an NSAlert with a title, message text and up to three buttons, each added only when its
 * label passes the IsEmpty check. The constants give the result codes AppKit returns for the
 * first, second and third buttons, and the Icon and IsWarn setters write through to the wrapped
 * alert.
 */
using System;
using AppKit;
using GarroVik;

namespace GarroVik
{
	public class AirAlert
	{
		public AirAlert (string title, string defaultButton, string msg)
			:this(title,defaultButton,null,null,msg)
		{
			
		}
		public AirAlert (string title, string defaultButton, string alternateButton, string msg)
			:this(title,defaultButton,alternateButton,null,msg)
		{
		}
		public AirAlert (string title, string defaultButton, string alternateButton, string otherButton,string msg)
		{
			this.Alert=new NSAlert();
			if(title!=null)
			{
				this.Alert.MessageText=title;
			}
			if(msg!=null)
			{
				this.Alert.InformativeText=msg;
			}
			// AppKit numbers buttons in the order added, so with an empty default label the
			// alternate button becomes the first and returns 1000, not 1001.
			if(!defaultButton.IsEmpty())
			{
				this.Alert.AddButton(defaultButton);				
			}
			if(!alternateButton.IsEmpty())
			{
				this.Alert.AddButton(alternateButton);
			}
			if(!otherButton.IsEmpty())
			{
				this.Alert.AddButton(otherButton);
			}
		}
		
		public static readonly int DefaultButton=1000;
		public static readonly int AlternateButton=1001;
		public static readonly int OtherButton=1002;
		public static readonly int ExchangeButton=1003;
		
		public Action<nint> Action;
		/// <summary>
		/// The window the alert's sheet attaches to; when null, the window that shows it.
		/// </summary>
		public NSWindow DocWindow { get; set; }
		public NSAlert Alert { get; set;}
		/// <summary>
		/// Ignored when Alert is null; the icon is not kept anywhere else.
		/// </summary>
		public NSImage Icon { set{if(this.Alert!=null){this.Alert.Icon=value;}} }
		/// <summary>
		/// Setting false does nothing; it does not clear an icon already set.
		/// </summary>
		public bool IsWarn {set{if(value){this.Icon=ResourcesHelper.GetImage("warn.png");}}}
	}
}
