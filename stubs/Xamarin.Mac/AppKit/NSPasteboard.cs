// Stand-in for Apple's frameworks (Xamarin.Mac): pasteboards. A pasteboard keeps in memory the
// items written to it; each item keeps its values by type. The pasteboard's own values are those
// of its first item.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace AppKit
{
	public partial class NSPasteboard : NSObject
	{
		static readonly NSPasteboard general = new NSPasteboard ();

		readonly List<NSPasteboardItem> items = new List<NSPasteboardItem> ();

		public static NSPasteboard GeneralPasteboard { get { return general; } }

		public static readonly NSString NSStringType = new NSString ("public.utf8-plain-text");
		public static readonly NSString NSFilenamesType = new NSString ("NSFilenamesPboardType");
		public static readonly NSString NSFilesPromiseType = new NSString ("Apple files promise pasteboard type");
		public static readonly NSString NSTiffType = new NSString ("public.tiff");
		public static readonly NSString NSUrlType = new NSString ("public.url");
		public static readonly NSString NSDragPasteboardName = new NSString ("Apple CFPasteboard drag");

		// Counts the times the contents were cleared.
		public virtual nint ChangeCount { get; private set; }

		public virtual NSPasteboardItem [] PasteboardItems { get { return items.ToArray (); } }

		public virtual string [] Types { get { return items.Count == 0 ? new string [0] : items [0].Types; } }

		NSPasteboardItem First {
			get {
				if (items.Count == 0)
					items.Add (new NSPasteboardItem ());
				return items [0];
			}
		}

		public virtual nint ClearContents ()
		{
			items.Clear ();
			return ++ChangeCount;
		}

		public virtual nint DeclareTypes (string [] newTypes, NSObject newOwner) { return ClearContents (); }

		public virtual bool SetStringForType (string str, string dataType) { return First.SetStringForType (str, dataType); }
		public virtual string GetStringForType (string dataType) { return items.Count == 0 ? null : items [0].GetStringForType (dataType); }
		public virtual bool SetDataForType (NSData data, string dataType) { return First.SetDataForType (data, dataType); }
		public virtual NSData GetDataForType (string dataType) { return items.Count == 0 ? null : items [0].GetDataForType (dataType); }

		public virtual bool SetPropertyListForType (NSObject plist, string dataType)
		{
			First.values [dataType] = plist;
			return true;
		}
	}

	public partial class NSPasteboardItem : NSObject
	{
		internal readonly Dictionary<string, object> values = new Dictionary<string, object> ();

		public virtual string [] Types { get { return values.Keys.ToArray (); } }

		public virtual bool SetStringForType (string str, string dataType)
		{
			values [dataType] = str;
			return true;
		}

		public virtual string GetStringForType (string dataType)
		{
			object v;
			return values.TryGetValue (dataType, out v) ? v as string : null;
		}

		public virtual bool SetDataForType (NSData data, string dataType)
		{
			values [dataType] = data;
			return true;
		}

		public virtual NSData GetDataForType (string dataType)
		{
			object v;
			return values.TryGetValue (dataType, out v) ? v as NSData : null;
		}
	}
}
