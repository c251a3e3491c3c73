using System;
using GarroVik;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// A JSON true or false; ToString gives "true" or "false".
	/// </summary>
	public class JsonBoolean : IJsonBoolean
	{
		public JsonBoolean(bool value)
		{
			Value = value;
		}

		public bool Value { get; private set; }

		public JsonTypeCode JsonTypeCode
		{
			get { return JsonTypeCode.Boolean; }
		}

		public void Write(IJsonWriter writer)
		{
			writer.WriteValue(ToString());
		}

		public bool Equals(IJsonBoolean other)
		{
			return other != null && Value == other.Value;
		}

		public bool Equals(bool other)
		{
			return Value == other;
		}

		public override bool Equals(object obj)
		{
			if (obj is bool)
				return Equals((bool)obj);
			return Equals(obj as IJsonBoolean);
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		public override string ToString()
		{
			return Value ? "true" : "false";
		}
	}
}
