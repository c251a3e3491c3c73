// Stand-in for Apple's frameworks (Xamarin.Mac): NSFileWrapper, a file held in memory: its name and its bytes.
using System;

namespace Foundation
{
	public partial class NSFileWrapper : NSObject
	{
		NSData contents;

		public NSFileWrapper () { }

		public NSFileWrapper (NSData contents)
		{
			this.contents = contents;
		}

		public virtual string PreferredFilename { get; set; }

		public virtual NSData GetRegularFileContents () { return contents; }
	}
}
