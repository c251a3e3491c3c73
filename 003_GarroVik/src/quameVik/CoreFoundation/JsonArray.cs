using System.Collections.Generic;
using GarroVik;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// A JSON array. Plain strings, numbers and bools are wrapped on Add.
	/// </summary>
	public class JsonArray : List<IJsonType>, IJsonType
	{
		public JsonArray()
		{
		}

		public JsonTypeCode JsonTypeCode
		{
			get { return JsonTypeCode.Array; }
		}

		public void Add(string value)
		{
			Add(JsonString.Create(value));
		}

		public void Add(double value)
		{
			Add(new JsonNumber(value));
		}

		public void Add(bool value)
		{
			Add(new JsonBoolean(value));
		}

		public void Write(IJsonWriter writer)
		{
			writer.WriteBeginArray();
			foreach (var item in this)
			{
				JsonNull.OrNull(item).Write(writer);
			}
			writer.WriteEndArray();
		}

		/// <summary>
		/// The array as JSON text.
		/// </summary>
		public override string ToString()
		{
			return JsonParser.SaveString(this);
		}
	}
}
