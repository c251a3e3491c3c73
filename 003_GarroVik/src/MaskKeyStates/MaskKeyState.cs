/*
 * Reads the 4-byte mask key that starts at offset. It then finishes a frame with an empty payload,
 * or moves on to the payload state and continues at once if bytes are already buffered.
 */
using WebSocket4Net.Protocol;

namespace MaskKeyStates
{
	internal class MaskKeyState : FrameParsing.FrameParseState
	{
		public override int ParseFrame(int offset, WebSocketDataFrame frame, out ParserContracts.FrameState nextState)
		{
			// For example, offset 2 needs at least 6 buffered bytes.
			int requiredLength = offset + 4;
			if (frame.Length < requiredLength)
			{
				nextState = this;
				return -1;
			}
			frame.MaskKey = frame.InnerData.ToArrayData(offset, 4);
			if (frame.ActualPayloadLength == 0L)
			{
				nextState = null;
				return frame.Length - requiredLength;
			}
			nextState = new PayloadStates.PayloadState();
			if (frame.Length > requiredLength)
			{
				return nextState.ParseFrame(requiredLength, frame, out nextState);
			}
			return 0;
		}
	}
}
