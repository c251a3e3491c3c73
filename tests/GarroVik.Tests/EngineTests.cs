using System;
using ParserContracts;
using WebSocket4Net.Common;
using WebSocket4Net.Protocol;
using Xunit;

namespace GarroVik.Tests
{
	// The engine rules that the mirror and transfer jobs rest on.
	public class EngineTests
	{
		// A masked binary WebSocket frame of the mirror, with a 16-bit length (126) of 300 bytes,
		// followed by 5 bytes of the next frame: the frame states read the header, the length and
		// the mask key, and report the 5 bytes past the end.
		[Fact]
		public void MirrorFrameIsParsedFromBytes ()
		{
			var bytes = new byte [2 + 2 + 4 + 300 + 5];
			bytes [0] = 0x82;
			bytes [1] = 0x80 | 126;
			bytes [2] = 0x01;
			bytes [3] = 0x2C;
			Array.Copy (new byte [] { 9, 8, 7, 6 }, 0, bytes, 4, 4);
			var frame = new WebSocketDataFrame (new ArraySegmentList ());
			frame.InnerData.AddSegment (bytes, 0, bytes.Length);
			var header = (FrameState)typeof (FrameState).Assembly.GetType ("FrameParsing.FrameParseState").GetMethod ("GetHeaderState").Invoke (null, null);

			FrameState next;
			var left = header.ParseFrame (0, frame, out next);

			Assert.Null (next);
			Assert.Equal (5, left);
			Assert.Equal (300, frame.ActualPayloadLength);
			Assert.Equal (new byte [] { 9, 8, 7, 6 }, frame.MaskKey);
		}
	}
}
