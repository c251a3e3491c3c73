// Stand-in for Apple's frameworks (Xamarin.Mac): NSData and NSMutableData keep real bytes, with
// Bytes pinned so that Marshal.Copy can read them.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace Foundation
{
	public enum NSDataWritingOptions : ulong
	{
		Atomic = 1,
		WithoutOverwriting = 2,
		FileProtectionNone = 0x10000000,
		FileProtectionComplete = 0x20000000,
	}

	public partial class NSData : NSObject
	{
		protected byte [] data = new byte [0];
		protected int count;
		GCHandle pin;

		public NSData () { }

		public static NSData FromArray (byte [] buffer)
		{
			var d = new NSData ();
			d.data = (byte [])buffer.Clone ();
			d.count = buffer.Length;
			return d;
		}

		public static NSData FromData (NSData source) { return FromArray (source.ToArray ()); }
		public static NSData FromString (string s) { return FromArray (Encoding.UTF8.GetBytes (s ?? string.Empty)); }
		public static NSData FromString (string s, NSStringEncoding encoding) { return FromString (s); }
		public static NSData FromFile (string path) { return File.Exists (path) ? FromArray (File.ReadAllBytes (path)) : null; }
		public static NSData FromStream (Stream stream)
		{
			using (var ms = new MemoryStream ()) {
				stream.CopyTo (ms);
				return FromArray (ms.ToArray ());
			}
		}
		public static NSData FromUrl (NSUrl url)
		{
			if (url.IsFileUrl)
				return FromFile (url.Path);
			NSUrlResponse response;
			NSError error;
			var data = NSUrlConnection.SendSynchronousRequest (new NSUrlRequest (url), out response, out error);
			return error == null ? data : null;
		}

		public uint Length { get { return (uint)count; } }

		public IntPtr Bytes {
			get {
				if (pin.IsAllocated) {
					if (pin.Target == data)
						return pin.AddrOfPinnedObject ();
					pin.Free ();
				}
				pin = GCHandle.Alloc (data, GCHandleType.Pinned);
				return pin.AddrOfPinnedObject ();
			}
		}

		public byte [] ToArray ()
		{
			var copy = new byte [count];
			Buffer.BlockCopy (data, 0, copy, 0, count);
			return copy;
		}

		public Stream AsStream () { return new MemoryStream (ToArray (), false); }

		public byte this [nint index] { get { return data [(long)index]; } }

		public bool Save (string file, bool auxiliaryFile)
		{
			try {
				File.WriteAllBytes (file, ToArray ());
				return true;
			} catch (Exception) {
				return false;
			}
		}

		public bool Save (string file, bool auxiliaryFile, out NSError error)
		{
			return Save (file, auxiliaryFile ? NSDataWritingOptions.Atomic : 0, out error);
		}

		public bool Save (string file, NSDataWritingOptions options, out NSError error)
		{
			error = null;
			try {
				File.WriteAllBytes (file, ToArray ());
				return true;
			} catch (Exception e) {
				error = new NSError (new NSString ("NSCocoaErrorDomain"), 512, null, e.Message);
				return false;
			}
		}

		public string GetBase64EncodedString (NSDataBase64EncodingOptions options) { return Convert.ToBase64String (ToArray ()); }

		public override string ToString () { return Encoding.UTF8.GetString (data, 0, count); }

		public NSString ToString (NSStringEncoding encoding)
		{
			var bytes = ToArray ();
			switch (encoding) {
			case NSStringEncoding.ASCIIStringEncoding:
				return new NSString (Encoding.ASCII.GetString (bytes));
			case NSStringEncoding.Unicode:
				return new NSString (Encoding.Unicode.GetString (bytes));
			default:
				return new NSString (Encoding.UTF8.GetString (bytes));
			}
		}

		public static implicit operator NSData (string s) { return FromString (s); }
		public static explicit operator NSString (NSData d) { return new NSString (d.ToString ()); }

		protected override void Dispose (bool disposing)
		{
			if (pin.IsAllocated)
				pin.Free ();
		}
	}

	public enum NSDataBase64EncodingOptions : ulong
	{
		None = 0,
	}

	public enum NSStringEncoding : ulong
	{
		ASCIIStringEncoding = 1,
		UTF8 = 4,
		Unicode = 10,
	}

	public partial class NSMutableData : NSData
	{
		public NSMutableData () { }
		public NSMutableData (nuint capacity) { data = new byte [(int)(ulong)capacity]; }

		public void SetData (NSData aData)
		{
			data = aData.ToArray ();
			count = data.Length;
		}

		public void AppendData (NSData other)
		{
			AppendBytes (other.ToArray ());
		}

		public void AppendBytes (byte [] bytes)
		{
			if (count + bytes.Length > data.Length) {
				var grown = new byte [Math.Max (count + bytes.Length, data.Length * 2)];
				Buffer.BlockCopy (data, 0, grown, 0, count);
				data = grown;
			}
			Buffer.BlockCopy (bytes, 0, data, count, bytes.Length);
			count += bytes.Length;
		}

		public void AppendBytes (IntPtr bytes, nuint len)
		{
			var buffer = new byte [(int)(ulong)len];
			Marshal.Copy (bytes, buffer, 0, buffer.Length);
			AppendBytes (buffer);
		}

		public void AppendBytes (byte [] bytes, nint start, nint len)
		{
			var part = new byte [(int)len];
			Buffer.BlockCopy (bytes, (int)start, part, 0, part.Length);
			AppendBytes (part);
		}

		public new uint Length {
			get { return base.Length; }
			set {
				var n = (int)value;
				var resized = new byte [n];
				Buffer.BlockCopy (data, 0, resized, 0, Math.Min (n, count));
				data = resized;
				count = n;
			}
		}
	}
}
