using quameVik.CoreFoundation;
using Xunit;

namespace GarroVik.Tests
{
	public class JsonTests
	{
		// A phone-style message: parsed, written back, parsed again, and read as the app's handlers read it.
		[Fact]
		public void RoundTripKeepsNestingEscapesNumbersBooleansAndNull ()
		{
			var text = "{\"type\":\"sms\",\"body\":{\"text\":\"line1\\nsaid \\\"hi\\\" \\u4f60\\u597d \\\\ /\",\"ids\":[1,-2.5,12345678901],\"read\":true,\"addr\":null}}";
			var json = JsonParser.ParseString (JsonParser.SaveString (JsonParser.ParseString (text)));
			var body = json ["body"] as JsonObject;
			Assert.Equal ("sms", (json ["type"] as JsonString).Value);
			Assert.Equal ("line1\nsaid \"hi\" 你好 \\ /", body ["text"].ToString ());
			Assert.Equal (new [] { 1, -2.5, 12345678901 }, ((JsonArray)body ["ids"]).ConvertAll (n => ((JsonNumber)n).Value));
			Assert.True ((body ["read"] as JsonBoolean).Value);
			Assert.Equal (JsonTypeCode.Null, body ["addr"].JsonTypeCode);
			Assert.Equal (JsonParser.SaveString (JsonParser.ParseString (text)), json.ToString ());
			Assert.Null (JsonParser.ParseString ("{\"a\":1"));
		}
	}
}
