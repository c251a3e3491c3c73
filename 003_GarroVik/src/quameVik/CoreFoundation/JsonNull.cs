using GarroVik;

namespace quameVik.CoreFoundation
{
	/// <summary>
	/// The JSON null. The parser gives this instead of a C# null, so a value's JsonTypeCode can
	/// always be read.
	/// </summary>
	public class JsonNull : IJsonType
	{
		public static readonly JsonNull Value = new JsonNull();

		public JsonTypeCode JsonTypeCode
		{
			get { return JsonTypeCode.Null; }
		}

		public void Write(IJsonWriter writer)
		{
			writer.WriteValue("null");
		}

		public override string ToString()
		{
			return "null";
		}

		internal static IJsonType OrNull(IJsonType value)
		{
			return value ?? Value;
		}
	}
}
