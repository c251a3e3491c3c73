using WebSocket4Net.Protocol;

namespace ParserContracts
{
	/// <summary>
	/// One stage of reading a WebSocket frame (header, extended length, mask key, payload). See
	/// FrameParsing.FrameParseState for the meaning of the result.
	/// </summary>
	public interface FrameState
	{
		int ParseFrame(int offset, WebSocketDataFrame frame, out FrameState nextState);
	}
}
