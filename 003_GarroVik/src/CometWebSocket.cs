using System;
using WebSocket4Net;

namespace GarroVik
{
	/// <summary>
	/// A mirror connection over a websocket: SendMsg sends a JSON message and hands the next reply to its callback.
	/// </summary>
	public class CometWebSocket
	{
		readonly WebSocket ws;

		public CometWebSocket(WebSocket ws)
		{
			this.ws = ws;
		}

		public void SendMsg(JsonObject msg, Action<string> response)
		{
			EventHandler<MessageReceivedEventArgs> handler = null;
			handler = (sender, e) =>
			{
				ws.MessageReceived -= handler;
				response?.Invoke(e.Message);
			};
			ws.MessageReceived += handler;
			ws.Send(JsonParser.SaveString(msg));
		}
	}
}
