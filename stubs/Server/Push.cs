// Stand-in for the vendor's push channel: the WebSocket that the app opens after sign-in
// (ws://127.0.0.1:<port>/api/socket_mac.ashx?...&session=<session token>), open to a session that
// the server issued. It answers the app's handshake and heartbeat with "OK", and a ping with a pong, and
// carries to the app the messages that the account raises (Routes.Kickout).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Server
{
	public static class Push
	{
		static readonly Dictionary<Stream, string> channels = new Dictionary<Stream, string> ();

		// A text message to each open channel of the account; how many took it.
		public static int Send (string account, string text)
		{
			int sent = 0;
			lock (channels)
				foreach (var channel in channels.Where (c => c.Value == account).Select (c => c.Key).ToList ()) {
					try {
						Send (channel, Encoding.UTF8.GetBytes (text), 1);
						sent++;
					} catch (IOException) {
					}
				}
			return sent;
		}

		public static void Serve (Stream stream, Request req)
		{
			var account = Routes.AccountOfSession (req ["session"]);
			if (account == null) {
				Program.Write (stream, "HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\n\r\n");
				return;
			}
			string accept = Convert.ToBase64String (SHA1.Create ().ComputeHash (Encoding.ASCII.GetBytes (
				req.Headers ["Sec-WebSocket-Key"] + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
			Program.Write (stream, "HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\n" +
				"Sec-WebSocket-Accept: " + accept + "\r\n\r\n");
			Console.Error.WriteLine ("push open {0}", account);
			lock (channels)
				channels [stream] = account;
			try {
				while (true) {
					int head = stream.ReadByte (), len = stream.ReadByte ();
					if (head < 0 || len < 0 || (head & 0x0f) == 8)
						break;
					long length = len & 0x7f;
					if (length == 126)
						length = BitConverter.ToUInt16 (Reverse (Program.ReadBytes (stream, 2)), 0);
					else if (length == 127)
						length = (long)BitConverter.ToUInt64 (Reverse (Program.ReadBytes (stream, 8)), 0);
					var mask = (len & 0x80) != 0 ? Program.ReadBytes (stream, 4) : new byte[4];
					var data = Program.ReadBytes (stream, (int)length);
					for (int i = 0; i < data.Length; i++)
						data [i] ^= mask [i % 4];
					if ((head & 0x0f) == 9)
						Send (stream, data, 10);
					else if ((head & 0x0f) == 1)
						Send (stream, Encoding.UTF8.GetBytes ("OK"), 1);
				}
			} catch (IOException) {
			}
			lock (channels)
				channels.Remove (stream);
			Console.Error.WriteLine ("push closed {0}", account);
		}

		// A frame of the server (not masked), of up to 64 KB.
		static void Send (Stream stream, byte[] data, int opcode)
		{
			var frame = data.Length < 126 ? new byte[] { (byte)(0x80 | opcode), (byte)data.Length }
				: new byte[] { (byte)(0x80 | opcode), 126, (byte)(data.Length >> 8), (byte)data.Length };
			lock (stream) {
				stream.Write (frame, 0, frame.Length);
				stream.Write (data, 0, data.Length);
				stream.Flush ();
			}
		}

		static byte[] Reverse (byte[] bytes)
		{
			Array.Reverse (bytes);
			return bytes;
		}
	}
}
