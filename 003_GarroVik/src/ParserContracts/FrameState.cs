using WebSocket4Net.Protocol;

namespace ParserContracts
{
	/// <summary>
	/// One stage of reading a WebSocket frame (FrameParsing.FrameParseState and its stages).
	/// </summary>
	internal interface FrameState
	{
		int ParseFrame(int offset, WebSocketDataFrame frame, out FrameState nextState);
	}
}
