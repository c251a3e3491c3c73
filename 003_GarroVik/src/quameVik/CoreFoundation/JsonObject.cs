using System.Collections.Generic;
using GarroVik;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// A JSON object: names mapped to values, written back in the order they were added.
	/// Plain strings, numbers and bools are wrapped on Add; a null string is stored as JsonNull.
	/// </summary>
	public class JsonObject : Dictionary<string, IJsonType>, IJsonType
	{
		public JsonObject()
		{
		}

		public JsonTypeCode JsonTypeCode
		{
			get { return JsonTypeCode.Object; }
		}

		public void Add(string key, string value)
		{
			Add(key, JsonString.Create(value));
		}

		public void Add(string key, double value)
		{
			Add(key, new JsonNumber(value));
		}

		public void Add(string key, bool value)
		{
			Add(key, new JsonBoolean(value));
		}

		public void Write(IJsonWriter writer)
		{
			writer.WriteBeginObject();
			foreach (var pair in this)
			{
				writer.WriteName(pair.Key);
				JsonNull.OrNull(pair.Value).Write(writer);
			}
			writer.WriteEndObject();
		}

		/// <summary>
		/// The object as JSON text.
		/// </summary>
		public override string ToString()
		{
			return JsonParser.SaveString(this);
		}
	}
}
