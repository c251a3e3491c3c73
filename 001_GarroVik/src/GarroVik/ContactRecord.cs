using System;
using System.CodeDom.Compiler;
using Foundation;

namespace GarroVik
{
	[Register("ContactRecord")]
	public class ContactRecord : AppKit.NSView
	{
		public ContactRecord()
		{
			Initialize();
		}

		/// <summary>
		/// Each constructor, including this one that wraps an existing native handle, calls
		/// Initialize, so shared setup runs however the view is created.
		/// </summary>
		public ContactRecord(IntPtr handle) : base(handle) 
		{
			Initialize();
		}

		/// <summary>
		/// Runs when the view is unarchived from an interface file.
		/// </summary>
		[Export("initWithCoder:")]
		public ContactRecord(NSCoder coder) : base(coder) 
		{
			Initialize();
		}

		void Initialize()
		{
		}

		void ReleaseDesignerOutlets()
		{
		}
	}
}
