using System;
using GarroVik;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// A JSON string. ToString gives the raw value, not the quoted JSON text.
	/// </summary>
	public class JsonString : IJsonString
	{
		public JsonString(string value)
		{
			Value = value ?? string.Empty;
		}

		public string Value { get; private set; }

		public JsonTypeCode JsonTypeCode
		{
			get { return JsonTypeCode.String; }
		}

		/// <summary>
		/// A null string becomes JsonNull.
		/// </summary>
		public static IJsonType Create(string value)
		{
			if (value == null)
				return JsonNull.Value;
			return new JsonString(value);
		}

		public void Write(IJsonWriter writer)
		{
			writer.WriteValue(JsonParser.QuoteString(Value));
		}

		public bool Equals(IJsonString other)
		{
			return other != null && Value == other.Value;
		}

		public bool Equals(string other)
		{
			return Value == other;
		}

		public int CompareTo(IJsonString other)
		{
			return other == null ? 1 : string.CompareOrdinal(Value, other.Value);
		}

		public int CompareTo(string other)
		{
			return string.CompareOrdinal(Value, other);
		}

		public override bool Equals(object obj)
		{
			if (obj is string)
				return Equals((string)obj);
			return Equals(obj as IJsonString);
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public override string ToString()
		{
			return Value;
		}
	}
}
