using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using GarroVik;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// Reads JSON text into JsonObject, JsonArray, JsonString, JsonNumber, JsonBoolean and
	/// JsonNull, and writes them back. Text that is not valid JSON parses to null.
	/// </summary>
	public static class JsonParser
	{
		/// <summary>
		/// Null when the text is empty, is not valid JSON or is not an object.
		/// </summary>
		public static JsonObject ParseString(string text)
		{
			return ParseJson(text) as JsonObject;
		}

		/// <summary>
		/// Null when the text is empty or is not valid JSON. Whitespace may surround the value;
		/// anything else after it makes the text invalid.
		/// </summary>
		public static IJsonType ParseJson(string text)
		{
			if (string.IsNullOrEmpty(text))
				return null;
			var reader = new Reader(text);
			try
			{
				var value = reader.ReadValue();
				reader.SkipWhitespace();
				return reader.AtEnd ? value : null;
			}
			catch (FormatException)
			{
				return null;
			}
		}

		/// <summary>
		/// The value as compact JSON text; a null value gives "null".
		/// </summary>
		public static string SaveString(IJsonType value)
		{
			var writer = new TextWriter();
			JsonNull.OrNull(value).Write(writer);
			return writer.ToString();
		}

		/// <summary>
		/// The string in quotes, with quote, backslash and control characters escaped.
		/// </summary>
		internal static string QuoteString(string value)
		{
			var builder = new StringBuilder(value.Length + 2);
			builder.Append('"');
			foreach (char c in value)
			{
				switch (c)
				{
					case '"': builder.Append("\\\""); break;
					case '\\': builder.Append("\\\\"); break;
					case '\b': builder.Append("\\b"); break;
					case '\f': builder.Append("\\f"); break;
					case '\n': builder.Append("\\n"); break;
					case '\r': builder.Append("\\r"); break;
					case '\t': builder.Append("\\t"); break;
					default:
						if (c < ' ')
							builder.Append("\\u").Append(((int)c).ToString("x4"));
						else
							builder.Append(c);
						break;
				}
			}
			builder.Append('"');
			return builder.ToString();
		}

		// Writes compact JSON text, putting the commas and colons between the values it is given.
		private class TextWriter : IJsonWriter
		{
			private readonly StringBuilder builder = new StringBuilder();
			private readonly Stack<JsonStructType> structs = new Stack<JsonStructType>();
			private JsonTokenType lastToken = JsonTokenType.None;

			public void WriteBeginArray()
			{
				BeginToken(JsonTokenType.BeginArray);
				builder.Append('[');
				structs.Push(JsonStructType.Array);
			}

			public void WriteEndArray()
			{
				structs.Pop();
				builder.Append(']');
				lastToken = JsonTokenType.EndArray;
			}

			public void WriteBeginObject()
			{
				BeginToken(JsonTokenType.BeginObject);
				builder.Append('{');
				structs.Push(JsonStructType.Object);
			}

			public void WriteEndObject()
			{
				structs.Pop();
				builder.Append('}');
				lastToken = JsonTokenType.EndObject;
			}

			public void WriteName(string value)
			{
				BeginToken(JsonTokenType.Name);
				builder.Append(QuoteString(value)).Append(':');
			}

			public void WriteValue(string value)
			{
				BeginToken(JsonTokenType.Value);
				builder.Append(value);
			}

			// A comma goes before a name, or before a value in an array, that follows another.
			private void BeginToken(JsonTokenType token)
			{
				bool inArray = structs.Count > 0 && structs.Peek() == JsonStructType.Array;
				bool follows = lastToken == JsonTokenType.Value || lastToken == JsonTokenType.EndArray || lastToken == JsonTokenType.EndObject;
				if (follows && (token == JsonTokenType.Name || inArray))
					builder.Append(',');
				lastToken = token;
			}

			public override string ToString()
			{
				return builder.ToString();
			}
		}

		// Recursive descent over the text; any error throws FormatException.
		private class Reader
		{
			private readonly string text;
			private int position;

			public Reader(string text)
			{
				this.text = text;
			}

			public bool AtEnd
			{
				get { return position >= text.Length; }
			}

			public void SkipWhitespace()
			{
				while (!AtEnd && char.IsWhiteSpace(text[position]))
					position++;
			}

			public IJsonType ReadValue()
			{
				SkipWhitespace();
				switch (Peek())
				{
					case '{': return ReadObject();
					case '[': return ReadArray();
					case '"': return new JsonString(ReadString());
					case 't': Expect("true"); return new JsonBoolean(true);
					case 'f': Expect("false"); return new JsonBoolean(false);
					case 'n': Expect("null"); return JsonNull.Value;
					default: return ReadNumber();
				}
			}

			private JsonObject ReadObject()
			{
				var result = new JsonObject();
				position++;
				SkipWhitespace();
				if (Peek() == '}')
				{
					position++;
					return result;
				}
				while (true)
				{
					SkipWhitespace();
					if (Peek() != '"')
						throw new FormatException("Name expected at " + position);
					string name = ReadString();
					SkipWhitespace();
					if (Next() != ':')
						throw new FormatException("':' expected at " + position);
					// A repeated name keeps the last value.
					result[name] = ReadValue();
					SkipWhitespace();
					char c = Next();
					if (c == '}')
						return result;
					if (c != ',')
						throw new FormatException("',' or '}' expected at " + position);
				}
			}

			private JsonArray ReadArray()
			{
				var result = new JsonArray();
				position++;
				SkipWhitespace();
				if (Peek() == ']')
				{
					position++;
					return result;
				}
				while (true)
				{
					result.Add(ReadValue());
					SkipWhitespace();
					char c = Next();
					if (c == ']')
						return result;
					if (c != ',')
						throw new FormatException("',' or ']' expected at " + position);
				}
			}

			private string ReadString()
			{
				var builder = new StringBuilder();
				position++;
				while (true)
				{
					char c = Next();
					if (c == '"')
						return builder.ToString();
					if (c != '\\')
					{
						builder.Append(c);
						continue;
					}
					c = Next();
					switch (c)
					{
						case '"': case '\\': case '/': builder.Append(c); break;
						case 'b': builder.Append('\b'); break;
						case 'f': builder.Append('\f'); break;
						case 'n': builder.Append('\n'); break;
						case 'r': builder.Append('\r'); break;
						case 't': builder.Append('\t'); break;
						case 'u':
							if (position + 4 > text.Length)
								throw new FormatException("Short \\u escape at " + position);
							builder.Append((char)int.Parse(text.Substring(position, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
							position += 4;
							break;
						default:
							throw new FormatException("Bad escape at " + position);
					}
				}
			}

			private JsonNumber ReadNumber()
			{
				int start = position;
				while (!AtEnd && "+-0123456789.eE".IndexOf(text[position]) >= 0)
					position++;
				double value;
				if (!double.TryParse(text.Substring(start, position - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
					throw new FormatException("Value expected at " + start);
				return new JsonNumber(value);
			}

			private void Expect(string word)
			{
				if (string.CompareOrdinal(text, position, word, 0, word.Length) != 0)
					throw new FormatException(word + " expected at " + position);
				position += word.Length;
			}

			private char Peek()
			{
				if (AtEnd)
					throw new FormatException("Unexpected end");
				return text[position];
			}

			private char Next()
			{
				char c = Peek();
				position++;
				return c;
			}
		}
	}
}
