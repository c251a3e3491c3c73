// Stand-in for Apple's frameworks (Xamarin.Mac): NSDictionary and NSMutableDictionary, an
// ordered map of NSObject keys to NSObject values.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
	public partial class NSDictionary : NSObject, IEnumerable<KeyValuePair<NSObject, NSObject>>
	{
		internal readonly List<KeyValuePair<NSObject, NSObject>> items = new List<KeyValuePair<NSObject, NSObject>> ();

		public NSDictionary () { }

		public NSDictionary (NSObject key, NSObject value) { Put (key, value); }

		public NSDictionary (object key, object value, params object [] more)
		{
			Put (NSObject.FromObject (key), NSObject.FromObject (value));
			for (int i = 0; i + 1 < more.Length; i += 2)
				Put (NSObject.FromObject (more [i]), NSObject.FromObject (more [i + 1]));
		}

		public static NSDictionary FromObjectsAndKeys (object [] objects, object [] keys)
		{
			var d = new NSDictionary ();
			for (int i = 0; i < keys.Length; i++)
				d.Put (NSObject.FromObject (keys [i]), NSObject.FromObject (objects [i]));
			return d;
		}

		public static NSDictionary FromObjectAndKey (NSObject obj, NSObject key) { return new NSDictionary (key, obj); }

		// Reads an XML property list whose root is a dictionary; null when there is none.
		public static NSDictionary FromFile (string path) { return PropertyList.ReadFile (path) as NSDictionary; }

		public bool WriteToFile (string path, bool useAuxiliaryFile) { return PropertyList.WriteFile (this, path, useAuxiliaryFile); }

		internal void Put (NSObject key, NSObject value)
		{
			int i = IndexOf (key);
			if (i >= 0)
				items [i] = new KeyValuePair<NSObject, NSObject> (items [i].Key, value);
			else
				items.Add (new KeyValuePair<NSObject, NSObject> (key, value));
		}

		internal int IndexOf (NSObject key)
		{
			for (int i = 0; i < items.Count; i++)
				if (Equals (items [i].Key, key))
					return i;
			return -1;
		}

		public nuint Count { get { return (nuint)(ulong)items.Count; } }
		public NSObject [] Keys { get { return items.Select (p => p.Key).ToArray (); } }
		public NSObject [] Values { get { return items.Select (p => p.Value).ToArray (); } }

		public bool ContainsKey (NSObject key) { return IndexOf (key) >= 0; }

		public NSObject ObjectForKey (NSObject key)
		{
			int i = IndexOf (key);
			return i >= 0 ? items [i].Value : null;
		}

		public override NSObject ValueForKey (NSString key) { return ObjectForKey (key); }

		public bool TryGetValue (NSObject key, out NSObject value)
		{
			value = ObjectForKey (key);
			return IndexOf (key) >= 0;
		}

		public virtual NSObject this [NSObject key] {
			get { return ObjectForKey (key); }
			set { Put (key, value); }
		}

		public virtual NSObject this [NSString key] {
			get { return ObjectForKey (key); }
			set { Put (key, value); }
		}

		public virtual NSObject this [string key] {
			get { return ObjectForKey (new NSString (key)); }
			set { Put (new NSString (key), value); }
		}

		// A mutable copy is a new mutable dictionary with the same pairs.
		public override NSObject MutableCopy ()
		{
			var d = new NSMutableDictionary ();
			d.items.AddRange (items);
			return d;
		}

		public IEnumerator<KeyValuePair<NSObject, NSObject>> GetEnumerator () { return items.ToList ().GetEnumerator (); }
		IEnumerator IEnumerable.GetEnumerator () { return GetEnumerator (); }
	}

	public partial class NSMutableDictionary : NSDictionary
	{
		public NSMutableDictionary () { }

		public static new NSMutableDictionary FromFile (string path) { return PropertyList.ReadFile (path) as NSMutableDictionary; }

		public void Add (NSObject key, NSObject value) { Put (key, value); }
		public void SetValueForKey (NSObject value, NSObject key) { Put (key, value); }
		public override void SetValueForKey (NSObject value, NSString key) { Put (key, value); }
		public void SetObject (NSObject obj, NSObject key) { Put (key, obj); }
		public void Remove (NSObject key)
		{
			int i = IndexOf (key);
			if (i >= 0)
				items.RemoveAt (i);
		}
		public void RemoveObjectForKey (NSObject key) { Remove (key); }
		public void Clear () { items.Clear (); }
	}
}
