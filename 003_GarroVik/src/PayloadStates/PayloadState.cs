/*
 * Final parsing state: it succeeds once the whole payload after offset is buffered and reports how
 * many buffered bytes lie past this frame.
 */
using WebSocket4Net.Protocol;
using ParserContracts;

namespace PayloadStates
{
	internal class PayloadState : FrameParsing.FrameParseState
	{
		public override int ParseFrame(int offset, WebSocketDataFrame frame, out FrameState nextState)
		{
			long requiredLength = offset + frame.ActualPayloadLength;
			if (frame.Length < requiredLength)
			{
				nextState = this;
				return -1;
			}
			nextState = null;
			// For example, offset 6, payload 10 and Length 20 give 4 bytes past the frame.
			return frame.Length - (int)requiredLength;
		}
	}
}
