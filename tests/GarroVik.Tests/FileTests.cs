using Xunit;

namespace GarroVik.Tests
{
	// The file manager's list of a phone folder, built from the phone's listing reply.
	public class FileTests
	{
		[Fact]
		public void ListingReplyBecomesTheFolderNodes ()
		{
			var json = "{\"result\":1,\"files\":[" +
				"{\"name\":\"DCIM\",\"type\":1,\"size\":0,\"modified\":0}," +
				"{\"name\":\"a \\\"b\\\".txt\",\"type\":0,\"size\":1234,\"modified\":1700000000000}]}";

			var result = AirFileAdapter.ParseFiles (json, "/sdcard/");

			Assert.Equal (1, result.Code);
			Assert.Equal (2, result.Value.Count);
			Assert.True (result.Value [0].IsDirectory);
			Assert.Equal ("a \"b\".txt", result.Value [1].Name);
			Assert.True (result.Value [1].IsFile);
			Assert.Equal (1234, result.Value [1].Size);
			Assert.Equal ("/sdcard/", result.Value [1].FatherPath);
		}

		[Fact]
		public void ReplyThatIsNotJsonKeepsItsTextAsTheMessage ()
		{
			var result = AirFileAdapter.ParseFiles ("busy", "/sdcard/");

			Assert.Empty (result.Value);
			Assert.Equal ("busy", result.Message);
		}
	}
}
