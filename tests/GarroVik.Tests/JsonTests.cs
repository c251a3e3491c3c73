using quameVik.Android;
using quameVik.CoreFoundation;
using Xunit;

namespace GarroVik.Tests
{
	public class JsonTests
	{
		// A phone-style message: parsed, written back, parsed again, and read through the app's getters.
		[Fact]
		public void RoundTripKeepsNestingEscapesNumbersBooleansAndNull ()
		{
			var text = "{\"type\":\"sms\",\"body\":{\"text\":\"line1\\nsaid \\\"hi\\\" \\u4f60\\u597d \\\\ /\",\"ids\":[1,-2.5,12345678901],\"read\":true,\"addr\":null}}";
			var json = JsonParser.ParseString (JsonParser.SaveString (JsonParser.ParseString (text)));
			var body = (JsonObject)json ["body"];
			Assert.Equal ("sms", JsonGetValue.GetJsonString (json, "type"));
			Assert.Equal ("line1\nsaid \"hi\" 你好 \\ /", JsonGetValue.GetJsonString (body, "text"));
			Assert.Equal (new [] { 1, -2.5, 12345678901 }, ((JsonArray)body ["ids"]).ConvertAll (n => ((JsonNumber)n).Value));
			Assert.True (JsonGetValue.GetJsonBool (body, "read"));
			Assert.Equal (GarroVik.JsonTypeCode.Null, body ["addr"].JsonTypeCode);
			Assert.Equal (JsonParser.SaveString (JsonParser.ParseString (text)), JsonParser.SaveString (json));
			Assert.Null (JsonParser.ParseString ("{\"a\":1"));
		}
	}
}
