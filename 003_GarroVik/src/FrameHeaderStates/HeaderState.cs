/*
 * First parsing state: once the two fixed header bytes are buffered, it picks the next state from
 * the payload length and mask flag. If bytes beyond the header remain, parsing continues at once
 * in that state from offset 2.
 */
namespace FrameHeaderStates
{
	internal class HeaderState : FrameParsing.FrameParseState
	{
		public override int ParseFrame(int offset, WebSocket4Net.Protocol.WebSocketDataFrame frame, out ParserContracts.FrameState nextState)
		{
			if (frame.Length < 2)
			{
				nextState = this;
				return -1;
			}
			// Values 126 and 127 mean the real length sits in an extended field, so it is not
			// known yet.
			if (frame.PayloadLenght >= 126)
			{
				nextState = FrameParsing.FrameParseState.GetExtendedLengthState();
			}
			else
			{
				if (frame.HasMask)
				{
					nextState = FrameParsing.FrameParseState.GetMaskKeyState();
				}
				else
				{
					if (frame.ActualPayloadLength == 0L)
					{
						nextState = null;
						return frame.Length - 2;
					}
					nextState = FrameParsing.FrameParseState.GetPayloadState();
				}
			}
			if (frame.Length > 2)
			{
				return nextState.ParseFrame(2, frame, out nextState);
			}
			return 0;
		}
	}
}
