using CoreGraphics;
using Xunit;

namespace GarroVik.Tests
{
	public class MirrorTests
	{
		// A mouse press on the mirror goes to the phone as its type twice, the kind, X and Y, each a
		// big-endian 4-byte int; text goes as its type, its UTF-8 byte count, then the bytes.
		[Fact]
		public void MouseAndTextPacketsForThePhone ()
		{
			var type = (byte)VncPacket.MouseType.MOUSE_EVENT;
			var mouse = VncPacket.Mouse (new AirMouseEventArgs (new CGPoint (258, 3), MouseEventTypeEnum.MouseDown));
			Assert.Equal (new byte [] { 0, 0, 0, type, 0, 0, 0, type, 0, 0, 0, 0, 0, 0, 1, 2, 0, 0, 0, 3 }, mouse);
			var text = (byte)VncPacket.MouseType.MOUSE_TEXT;
			Assert.Equal (new byte [] { 0, 0, 0, text, 0, 0, 0, 3, (byte)'a', 0xC3, 0xA9 }, VncPacket.Text ("aé"));
		}
	}
}
