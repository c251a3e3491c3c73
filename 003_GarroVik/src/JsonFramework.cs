// The JSON library is quameVik.CoreFoundation's (003_GarroVik/src/quameVik/CoreFoundation/Json*.cs).
// These global usings give every file of the app the same classes under their plain names.
global using GarroVik.JsonFramework;
global using IJsonType = GarroVik.IJsonType;
global using JsonArray = quameVik.CoreFoundation.JsonArray;
global using JsonBoolean = quameVik.CoreFoundation.JsonBoolean;
global using JsonNull = quameVik.CoreFoundation.JsonNull;
global using JsonNumber = quameVik.CoreFoundation.JsonNumber;
global using JsonObject = quameVik.CoreFoundation.JsonObject;
global using JsonParser = quameVik.CoreFoundation.JsonParser;
global using JsonString = quameVik.CoreFoundation.JsonString;
global using JsonTypeCode = GarroVik.JsonTypeCode;

namespace GarroVik.JsonFramework
{
	public static class JsonExtensions
	{
		/// <summary>
		/// The value as JSON text, as JsonParser.SaveString gives it.
		/// </summary>
		public static string SaveString(this IJsonType value)
		{
			return JsonParser.SaveString(value);
		}
	}
}
