// Stand-in for Apple's frameworks (Xamarin.Mac): the native-sized numbers nfloat, nint and nuint,
// in namespace System as Xamarin.Mac has them. On these 64-bit machines they hold double, long
// and ulong.
using System.Globalization;

namespace System
{
	[Serializable]
	public struct nfloat : IComparable, IComparable<nfloat>, IEquatable<nfloat>, IFormattable
	{
		readonly double v;

		public nfloat (double value) { v = value; }
		public nfloat (float value) { v = value; }

		public static readonly nfloat MaxValue = new nfloat (double.MaxValue);
		public static readonly nfloat MinValue = new nfloat (double.MinValue);
		public static readonly nfloat Epsilon = new nfloat (double.Epsilon);
		public static readonly nfloat NaN = new nfloat (double.NaN);
		public static readonly nfloat PositiveInfinity = new nfloat (double.PositiveInfinity);
		public static readonly nfloat NegativeInfinity = new nfloat (double.NegativeInfinity);
		public static int Size { get { return 8; } }

		public static implicit operator nfloat (float value) { return new nfloat (value); }
		public static explicit operator nfloat (double value) { return new nfloat (value); }
		public static implicit operator nfloat (int value) { return new nfloat (value); }
		public static implicit operator nfloat (long value) { return new nfloat (value); }
		public static implicit operator nfloat (uint value) { return new nfloat (value); }
		public static implicit operator nfloat (ulong value) { return new nfloat (value); }
		public static implicit operator nfloat (nint value) { return new nfloat ((long)value); }
		public static implicit operator nfloat (nuint value) { return new nfloat ((ulong)value); }
		public static implicit operator double (nfloat value) { return value.v; }
		public static explicit operator float (nfloat value) { return (float)value.v; }
		public static explicit operator int (nfloat value) { return (int)value.v; }
		public static explicit operator long (nfloat value) { return (long)value.v; }
		public static explicit operator uint (nfloat value) { return (uint)value.v; }
		public static explicit operator ulong (nfloat value) { return (ulong)value.v; }
		public static explicit operator decimal (nfloat value) { return (decimal)value.v; }
		public static explicit operator nfloat (decimal value) { return new nfloat ((double)value); }
		public static explicit operator nint (nfloat value) { return new nint ((long)value.v); }

		public static nfloat operator + (nfloat a) { return a; }
		public static nfloat operator - (nfloat a) { return new nfloat (-a.v); }
		public static nfloat operator ++ (nfloat a) { return new nfloat (a.v + 1); }
		public static nfloat operator -- (nfloat a) { return new nfloat (a.v - 1); }
		public static nfloat operator + (nfloat a, nfloat b) { return new nfloat (a.v + b.v); }
		public static nfloat operator - (nfloat a, nfloat b) { return new nfloat (a.v - b.v); }
		public static nfloat operator * (nfloat a, nfloat b) { return new nfloat (a.v * b.v); }
		public static nfloat operator / (nfloat a, nfloat b) { return new nfloat (a.v / b.v); }
		public static nfloat operator % (nfloat a, nfloat b) { return new nfloat (a.v % b.v); }
		public static bool operator == (nfloat a, nfloat b) { return a.v == b.v; }
		public static bool operator != (nfloat a, nfloat b) { return a.v != b.v; }
		public static bool operator < (nfloat a, nfloat b) { return a.v < b.v; }
		public static bool operator > (nfloat a, nfloat b) { return a.v > b.v; }
		public static bool operator <= (nfloat a, nfloat b) { return a.v <= b.v; }
		public static bool operator >= (nfloat a, nfloat b) { return a.v >= b.v; }

		public static bool IsNaN (nfloat f) { return double.IsNaN (f.v); }
		public static bool IsInfinity (nfloat f) { return double.IsInfinity (f.v); }
		public static nfloat Parse (string s) { return new nfloat (double.Parse (s, CultureInfo.InvariantCulture)); }
		public static bool TryParse (string s, out nfloat result)
		{
			double d;
			bool ok = double.TryParse (s, NumberStyles.Float, CultureInfo.InvariantCulture, out d);
			result = new nfloat (d);
			return ok;
		}

		public int CompareTo (object obj) { return obj is nfloat ? v.CompareTo (((nfloat)obj).v) : v.CompareTo (obj); }
		public int CompareTo (nfloat other) { return v.CompareTo (other.v); }
		public bool Equals (nfloat other) { return v.Equals (other.v); }
		public override bool Equals (object obj) { return obj is nfloat && Equals ((nfloat)obj); }
		public override int GetHashCode () { return v.GetHashCode (); }
		public override string ToString () { return v.ToString (); }
		public string ToString (string format) { return v.ToString (format); }
		public string ToString (IFormatProvider provider) { return v.ToString (provider); }
		public string ToString (string format, IFormatProvider provider) { return v.ToString (format, provider); }
	}

	[Serializable]
	public struct nint : IComparable, IComparable<nint>, IEquatable<nint>, IFormattable
	{
		readonly long v;

		public nint (long value) { v = value; }
		public nint (int value) { v = value; }

		public static readonly nint MaxValue = new nint (long.MaxValue);
		public static readonly nint MinValue = new nint (long.MinValue);
		public static int Size { get { return 8; } }

		public static implicit operator nint (int value) { return new nint (value); }
		public static implicit operator nint (long value) { return new nint (value); }
		public static implicit operator nint (uint value) { return new nint (value); }
		public static implicit operator nint (short value) { return new nint (value); }
		public static implicit operator nint (byte value) { return new nint (value); }
		public static implicit operator long (nint value) { return value.v; }
		public static implicit operator double (nint value) { return value.v; }
		public static implicit operator float (nint value) { return value.v; }
		public static explicit operator int (nint value) { return (int)value.v; }
		public static explicit operator uint (nint value) { return (uint)value.v; }
		public static explicit operator ulong (nint value) { return (ulong)value.v; }
		public static explicit operator nuint (nint value) { return new nuint ((ulong)value.v); }
		public static explicit operator nint (ulong value) { return new nint ((long)value); }
		public static explicit operator nint (double value) { return new nint ((long)value); }
		public static explicit operator nint (IntPtr value) { return new nint (value.ToInt64 ()); }
		public static explicit operator IntPtr (nint value) { return new IntPtr (value.v); }

		public static nint operator + (nint a) { return a; }
		public static nint operator - (nint a) { return new nint (-a.v); }
		public static nint operator ~ (nint a) { return new nint (~a.v); }
		public static nint operator ++ (nint a) { return new nint (a.v + 1); }
		public static nint operator -- (nint a) { return new nint (a.v - 1); }
		public static nint operator + (nint a, nint b) { return new nint (a.v + b.v); }
		public static nint operator - (nint a, nint b) { return new nint (a.v - b.v); }
		public static nint operator * (nint a, nint b) { return new nint (a.v * b.v); }
		public static nint operator / (nint a, nint b) { return new nint (a.v / b.v); }
		public static nint operator % (nint a, nint b) { return new nint (a.v % b.v); }
		public static nint operator & (nint a, nint b) { return new nint (a.v & b.v); }
		public static nint operator | (nint a, nint b) { return new nint (a.v | b.v); }
		public static nint operator ^ (nint a, nint b) { return new nint (a.v ^ b.v); }
		public static nint operator << (nint a, int s) { return new nint (a.v << s); }
		public static nint operator >> (nint a, int s) { return new nint (a.v >> s); }
		public static bool operator == (nint a, nint b) { return a.v == b.v; }
		public static bool operator != (nint a, nint b) { return a.v != b.v; }
		public static bool operator < (nint a, nint b) { return a.v < b.v; }
		public static bool operator > (nint a, nint b) { return a.v > b.v; }
		public static bool operator <= (nint a, nint b) { return a.v <= b.v; }
		public static bool operator >= (nint a, nint b) { return a.v >= b.v; }

		public static nint Parse (string s) { return new nint (long.Parse (s)); }
		public int CompareTo (object obj) { return obj is nint ? v.CompareTo (((nint)obj).v) : v.CompareTo (obj); }
		public int CompareTo (nint other) { return v.CompareTo (other.v); }
		public bool Equals (nint other) { return v == other.v; }
		public override bool Equals (object obj) { return obj is nint && Equals ((nint)obj); }
		public override int GetHashCode () { return v.GetHashCode (); }
		public override string ToString () { return v.ToString (); }
		public string ToString (string format) { return v.ToString (format); }
		public string ToString (string format, IFormatProvider provider) { return v.ToString (format, provider); }
	}

	[Serializable]
	public struct nuint : IComparable, IComparable<nuint>, IEquatable<nuint>, IFormattable
	{
		readonly ulong v;

		public nuint (ulong value) { v = value; }
		public nuint (uint value) { v = value; }

		public static readonly nuint MaxValue = new nuint (ulong.MaxValue);
		public static readonly nuint MinValue = new nuint (0UL);
		public static int Size { get { return 8; } }

		public static implicit operator nuint (uint value) { return new nuint (value); }
		public static implicit operator nuint (ulong value) { return new nuint (value); }
		public static implicit operator nuint (ushort value) { return new nuint (value); }
		public static implicit operator nuint (byte value) { return new nuint (value); }
		public static implicit operator ulong (nuint value) { return value.v; }
		public static implicit operator double (nuint value) { return value.v; }
		public static explicit operator nuint (int value) { return new nuint ((ulong)value); }
		public static explicit operator nuint (long value) { return new nuint ((ulong)value); }
		public static explicit operator nuint (double value) { return new nuint ((ulong)value); }
		public static explicit operator int (nuint value) { return (int)value.v; }
		public static explicit operator uint (nuint value) { return (uint)value.v; }
		public static explicit operator long (nuint value) { return (long)value.v; }
		public static explicit operator nint (nuint value) { return new nint ((long)value.v); }

		public static nuint operator + (nuint a, nuint b) { return new nuint (a.v + b.v); }
		public static nuint operator - (nuint a, nuint b) { return new nuint (a.v - b.v); }
		public static nuint operator * (nuint a, nuint b) { return new nuint (a.v * b.v); }
		public static nuint operator / (nuint a, nuint b) { return new nuint (a.v / b.v); }
		public static nuint operator % (nuint a, nuint b) { return new nuint (a.v % b.v); }
		public static nuint operator & (nuint a, nuint b) { return new nuint (a.v & b.v); }
		public static nuint operator | (nuint a, nuint b) { return new nuint (a.v | b.v); }
		public static nuint operator ++ (nuint a) { return new nuint (a.v + 1); }
		public static nuint operator -- (nuint a) { return new nuint (a.v - 1); }
		public static bool operator == (nuint a, nuint b) { return a.v == b.v; }
		public static bool operator != (nuint a, nuint b) { return a.v != b.v; }
		public static bool operator < (nuint a, nuint b) { return a.v < b.v; }
		public static bool operator > (nuint a, nuint b) { return a.v > b.v; }
		public static bool operator <= (nuint a, nuint b) { return a.v <= b.v; }
		public static bool operator >= (nuint a, nuint b) { return a.v >= b.v; }

		public int CompareTo (object obj) { return obj is nuint ? v.CompareTo (((nuint)obj).v) : v.CompareTo (obj); }
		public int CompareTo (nuint other) { return v.CompareTo (other.v); }
		public bool Equals (nuint other) { return v == other.v; }
		public override bool Equals (object obj) { return obj is nuint && Equals ((nuint)obj); }
		public override int GetHashCode () { return v.GetHashCode (); }
		public override string ToString () { return v.ToString (); }
		public string ToString (string format, IFormatProvider provider) { return v.ToString (format, provider); }
	}
}
