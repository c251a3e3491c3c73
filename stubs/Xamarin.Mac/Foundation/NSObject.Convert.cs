// Stand-in for Apple's frameworks (Xamarin.Mac): NSObject.FromObject wraps a .NET value.
using System;

namespace Foundation
{
	public partial class NSObject
	{
		public static NSObject FromObject (object obj)
		{
			if (obj == null)
				return null;
			var ns = obj as NSObject;
			if (ns != null)
				return ns;
			var s = obj as string;
			if (s != null)
				return new NSString (s);
			if (obj is bool || obj is int || obj is long || obj is double || obj is float || obj is uint || obj is ulong || obj is short || obj is byte || obj is nint || obj is nfloat)
				return NSNumber.FromObject (obj);
			throw new ArgumentException ("can't wrap " + obj.GetType ());
		}
	}

	public partial class NSNumber : NSValue, IComparable
	{
		readonly object value;

		public NSNumber (object value) { this.value = value; }

		internal object Value { get { return value; } }

		internal static new NSNumber FromObject (object value)
		{
			if (value is nint)
				return new NSNumber ((long)(nint)value);
			if (value is nfloat)
				return new NSNumber ((double)(nfloat)value);
			return new NSNumber (value);
		}

		public static NSNumber FromBoolean (bool value) { return new NSNumber (value); }
		public static NSNumber FromInt16 (short value) { return new NSNumber (value); }
		public static NSNumber FromInt32 (int value) { return new NSNumber (value); }
		public static NSNumber FromInt64 (long value) { return new NSNumber (value); }
		public static NSNumber FromDouble (double value) { return new NSNumber (value); }
		public static NSNumber FromFloat (float value) { return new NSNumber (value); }
		public static NSNumber FromNInt (nint value) { return new NSNumber ((long)value); }

		public bool BoolValue { get { return Convert.ToBoolean (value); } }
		public int Int32Value { get { return Convert.ToInt32 (value); } }
		public long Int64Value { get { return Convert.ToInt64 (value); } }
		public ulong UInt64Value { get { return Convert.ToUInt64 (value); } }
		public uint UInt32Value { get { return Convert.ToUInt32 (value); } }
		public double DoubleValue { get { return Convert.ToDouble (value); } }
		public float FloatValue { get { return Convert.ToSingle (value); } }
		public nint NIntValue { get { return Convert.ToInt64 (value); } }
		public string StringValue { get { return ToString (); } }

		public static implicit operator NSNumber (int value) { return new NSNumber (value); }
		public static implicit operator NSNumber (long value) { return new NSNumber (value); }
		public static implicit operator NSNumber (double value) { return new NSNumber (value); }
		public static implicit operator NSNumber (float value) { return new NSNumber (value); }
		public static implicit operator NSNumber (bool value) { return new NSNumber (value); }

		public int CompareTo (object obj) { return DoubleValue.CompareTo (((NSNumber)obj).DoubleValue); }
		public override bool Equals (object obj)
		{
			var other = obj as NSNumber;
			return other != null && Equals (value, other.value);
		}
		public override int GetHashCode () { return value.GetHashCode (); }
		public override string ToString ()
		{
			if (value is bool)
				return (bool)value ? "1" : "0";
			return Convert.ToString (value, System.Globalization.CultureInfo.InvariantCulture);
		}
	}
}
