using System;
using System.Globalization;
using GarroVik;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// A JSON number, held as a double. It is written without a decimal point when it is whole.
	/// </summary>
	public class JsonNumber : IJsonNumber
	{
		public JsonNumber(double value)
		{
			Value = value;
		}

		public double Value { get; private set; }

		public JsonTypeCode JsonTypeCode
		{
			get { return JsonTypeCode.Number; }
		}

		public void Write(IJsonWriter writer)
		{
			writer.WriteValue(ToString());
		}

		public int CompareTo(IJsonNumber other)
		{
			return other == null ? 1 : Value.CompareTo(other.Value);
		}

		public bool Equals(IJsonNumber other)
		{
			return other != null && Value == other.Value;
		}

		public int CompareTo(double other)
		{
			return Value.CompareTo(other);
		}

		public bool Equals(double other)
		{
			return Value == other;
		}

		/// <summary>
		/// A null number equals no double.
		/// </summary>
		public static bool operator ==(JsonNumber number, double value)
		{
			return !ReferenceEquals(number, null) && number.Value == value;
		}

		public static bool operator !=(JsonNumber number, double value)
		{
			return !(number == value);
		}

		public override bool Equals(object obj)
		{
			if (obj is double)
				return Equals((double)obj);
			return Equals(obj as IJsonNumber);
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public string ToString(string format, IFormatProvider formatProvider)
		{
			return Value.ToString(format, formatProvider);
		}

		/// <summary>
		/// Invariant culture, round-trip form: 12 gives "12", 0.5 gives "0.5".
		/// </summary>
		public override string ToString()
		{
			return Value.ToString("R", CultureInfo.InvariantCulture);
		}
	}
}
