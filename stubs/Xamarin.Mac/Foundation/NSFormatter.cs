// Stand-in for Apple's frameworks (Xamarin.Mac): NSFormatter, the base of a cell's text formatter,
// NSSortDescriptor and NSIndexPath.
namespace Foundation
{
	public abstract partial class NSFormatter : NSObject
	{
		public virtual string StringFor (NSObject value) { return value == null ? null : value.ToString (); }

		public virtual bool GetObjectValue (out NSObject obj, string str, out NSString error)
		{
			obj = new NSString (str);
			error = null;
			return true;
		}

		public virtual bool IsPartialStringValid (string partialString, out string newString, out NSString error)
		{
			newString = null;
			error = null;
			return true;
		}
	}

	public partial class NSSortDescriptor : NSObject
	{
		public NSSortDescriptor (string key, bool ascending)
		{
			Key = key;
			Ascending = ascending;
		}

		public string Key { get; private set; }
		public bool Ascending { get; private set; }
	}

	public partial class NSIndexPath : NSObject
	{
		public nint Item { get; internal set; }
	}
}
