/*
 * Reads the extended payload-length field of a WebSocket frame as one step of the frame parser. It
 * waits until the header and the length bytes are buffered. It then moves to the mask-key or
 * payload state, or finishes a frame that has no payload.
 */
using WebSocket4Net.Protocol;
using ParserContracts;

namespace ExtendedLengthStates
{
	internal class ExtendedLengthState : FrameParsing.FrameParseState
	{
		public override int ParseFrame(int offset, WebSocketDataFrame frame, out FrameState nextState)
		{
			int requiredLength = 2;
			// The count is taken from the frame start, not from offset. Length 126 means 2 more
			// bytes, for 4 in all; 127 means 8 more, for 10 in all.
			requiredLength = ((frame.PayloadLenght != 126) ? (requiredLength + 8) : (requiredLength + 2));
			if (frame.Length < requiredLength)
			{
				nextState = this;
				return -1;
			}
			if (frame.HasMask)
			{
				nextState = FrameParsing.FrameParseState.GetMaskKeyState();
			}
			else
			{
				if (frame.ActualPayloadLength == 0L)
				{
					nextState = null;
					return frame.Length - requiredLength;
				}
				nextState = FrameParsing.FrameParseState.GetPayloadState();
			}
			if (frame.Length > requiredLength)
			{
				return nextState.ParseFrame(requiredLength, frame, out nextState);
			}
			return 0;
		}
	}
}
