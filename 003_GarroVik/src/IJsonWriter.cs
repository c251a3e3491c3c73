/*
 * Emits JSON tokens; WriteValue takes only strings, so values must arrive already formatted.
 */
namespace GarroVik
{
	public interface IJsonWriter
	{
		void WriteBeginArray();
		void WriteEndArray();
		void WriteBeginObject();
		void WriteEndObject();
		void WriteName(string value);
		void WriteValue(string value);
	}
}
