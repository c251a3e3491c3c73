// Stand-in for Apple's frameworks (Xamarin.Mac): Bonjour services. TXT records are encoded and
// decoded for real; publishing and browsing put nothing on the network, so a browser finds no
// service and a service is never resolved.
using System;
using System.IO;
using System.Text;

namespace Foundation
{
	public partial class NSNetServiceDelegate : NSObject
	{
		public NSNetServiceDelegate () { }
		public NSNetServiceDelegate (IntPtr handle) : base (handle) { }

		public virtual void Published (NSNetService sender) { }
		public virtual void PublishFailure (NSNetService sender, NSDictionary errors) { }
		public virtual void AddressResolved (NSNetService sender) { }
	}

	public partial class NSNetServiceBrowserDelegate : NSObject
	{
		public NSNetServiceBrowserDelegate () { }
		public NSNetServiceBrowserDelegate (IntPtr handle) : base (handle) { }

		public virtual void SearchStopped (NSNetServiceBrowser sender) { }
		public virtual void FoundService (NSNetServiceBrowser sender, NSNetService service, bool moreComing) { }
		public virtual void ServiceRemoved (NSNetServiceBrowser sender, NSNetService service, bool moreComing) { }
	}

	public class NSNetServiceEventArgs : EventArgs
	{
		public NSNetServiceEventArgs (NSNetService service) { Service = service; }

		public NSNetService Service { get; private set; }
	}

	public partial class NSNetService : NSObject
	{
		NSData txtRecord;

		public NSNetService (string domain, string type, string name, int port)
		{
			Domain = domain;
			Type = type;
			Name = name;
			Port = port;
			Addresses = new NSData [0];
		}

		public NSNetServiceDelegate Delegate { get; set; }
		public string Domain { get; private set; }
		public string Type { get; private set; }
		public string Name { get; private set; }
		public nint Port { get; private set; }
		public NSData [] Addresses { get; private set; }

		public event EventHandler AddressResolved;

		public NSData GetTxtRecordData () { return txtRecord; }
		public bool SetTxtRecordData (NSData data)
		{
			txtRecord = data;
			return true;
		}

		public void Schedule (NSRunLoop aRunLoop, string forMode) { }
		public void Publish () { }
		public void Resolve (double timeOut) { }
		public void Stop () { }

		// A TXT record is a run of strings "key=value", each led by its length in one byte.
		public static NSData DataFromTxtRecord (NSDictionary dictionary)
		{
			using (var ms = new MemoryStream ()) {
				foreach (var p in dictionary) {
					var data = p.Value as NSData;
					var value = data != null ? data.ToArray () : Encoding.UTF8.GetBytes (p.Value == null ? string.Empty : p.Value.ToString ());
					var key = Encoding.UTF8.GetBytes (p.Key.ToString () + "=");
					var length = Math.Min (255, key.Length + value.Length);
					ms.WriteByte ((byte)length);
					ms.Write (key, 0, key.Length);
					ms.Write (value, 0, length - key.Length);
				}
				return NSData.FromArray (ms.ToArray ());
			}
		}

		// The values are NSData, as Cocoa gives them.
		public static NSDictionary DictionaryFromTxtRecord (NSData data)
		{
			var d = new NSMutableDictionary ();
			if (data == null)
				return d;
			var bytes = data.ToArray ();
			for (int i = 0; i < bytes.Length; ) {
				int length = bytes [i++];
				length = Math.Min (length, bytes.Length - i);
				var entry = new byte [length];
				Buffer.BlockCopy (bytes, i, entry, 0, length);
				i += length;
				int eq = Array.IndexOf (entry, (byte)'=');
				var key = Encoding.UTF8.GetString (entry, 0, eq < 0 ? length : eq);
				var value = new byte [eq < 0 ? 0 : length - eq - 1];
				if (eq >= 0)
					Buffer.BlockCopy (entry, eq + 1, value, 0, value.Length);
				d.Add (new NSString (key), NSData.FromArray (value));
			}
			return d;
		}
	}

	public partial class NSNetServiceBrowser : NSObject
	{
		public NSNetServiceBrowser () { }

		public NSNetServiceBrowserDelegate Delegate { get; set; }

		public void Schedule (NSRunLoop aRunLoop, string forMode) { }
		public void SearchForServices (string type, string domain) { }

		public void Stop ()
		{
			if (Delegate != null)
				Delegate.SearchStopped (this);
		}
	}
}
