// Stand-in for the Android phone's LAN service: plain HTTP/1.1 for /checklogin and /sdctl/..., and
// the device pipe WebSocket (ws://ip:port/<token>) on the same port. Not the phone's own code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace Phone
{
	/// <summary>One HTTP request as the app sends it.</summary>
	class Request
	{
		public string Method, Path;
		public string Tail = "";
		public Dictionary<string, string> Args = new Dictionary<string, string> (StringComparer.OrdinalIgnoreCase);
		public byte[] Body = new byte[0];

		public string this [string key] => Args.TryGetValue (key, out var v) ? v : "";
		public int Int (string key, int otherwise = 0) => int.TryParse (this [key], out var v) ? v : otherwise;

		/// <summary>
		/// The app writes "http://ip:port/" + its path + "&sslVersion=..&?__token=.." when the path has
		/// no query (and "SendMsg&MsgContent=.."), so the path ends at the first '?' or '&' and the
		/// rest is read as fields split by either; repeated slashes are one.
		/// </summary>
		public static Request Parse (string method, string target)
		{
			var r = new Request { Method = method };
			int cut = target.IndexOfAny (new[] { '?', '&' });
			string path = cut >= 0 ? target.Substring (0, cut) : target;
			while (path.Contains ("//"))
				path = path.Replace ("//", "/");
			r.Path = path.TrimEnd ('/');
			if (cut >= 0)
				r.AddForm (target.Substring (cut + 1));
			return r;
		}

		public void AddForm (string form)
		{
			foreach (var pair in form.Split ('&', '?')) {
				if (pair.Length == 0)
					continue;
				int eq = pair.IndexOf ('=');
				string key = Uri.UnescapeDataString ((eq < 0 ? pair : pair.Substring (0, eq)).Replace ('+', ' '));
				string value = eq < 0 ? "" : Uri.UnescapeDataString (pair.Substring (eq + 1).Replace ('+', ' '));
				Args [key] = value;
			}
		}
	}

	/// <summary>A stream whose first byte was already read.</summary>
	class Prefixed : Stream
	{
		int first;
		readonly Stream inner;
		public Prefixed (int first, Stream inner) { this.first = first; this.inner = inner; }
		public override int Read (byte[] buffer, int offset, int count)
		{
			if (first < 0 || count == 0)
				return inner.Read (buffer, offset, count);
			buffer [offset] = (byte)first;
			first = -1;
			return 1;
		}
		public override void Write (byte[] buffer, int offset, int count) => inner.Write (buffer, offset, count);
		public override void Flush () => inner.Flush ();
		public override bool CanRead => true;
		public override bool CanWrite => true;
		public override bool CanSeek => false;
		public override long Length => throw new NotSupportedException ();
		public override long Position { get => throw new NotSupportedException (); set => throw new NotSupportedException (); }
		public override long Seek (long offset, SeekOrigin origin) => throw new NotSupportedException ();
		public override void SetLength (long value) => throw new NotSupportedException ();
	}

	/// <summary>What a route answers: a body and its type.</summary>
	class Reply
	{
		public int Status = 200;
		public string Type = "application/json; charset=utf-8";
		public byte[] Body;
		public string Headers = "";

		public static Reply Json (Newtonsoft.Json.Linq.JToken json) => new Reply { Body = Encoding.UTF8.GetBytes (json.ToString (Newtonsoft.Json.Formatting.None)) };
		public static Reply Bytes (byte[] body, string type) => new Reply { Body = body, Type = type };
		public static Reply Missing => new Reply { Status = 404, Type = "text/plain", Body = Encoding.UTF8.GetBytes ("not found") };
		public static Reply Refused => new Reply { Status = 403, Type = "text/plain", Body = Encoding.UTF8.GetBytes ("wrong token") };
	}

	/// <summary>
	/// The listener: each connection is one HTTP request, or the pipe when it asks for a WebSocket.
	/// </summary>
	class Lan
	{
		readonly TcpListener listener;
		readonly Func<Request, Reply> route;
		readonly Func<string, bool> pipeAllowed;
		/// <summary>The file port's protocol on the same port: its first byte is the high byte of a length, never a letter.</summary>
		public Action<Stream> Files;
		readonly List<Stream> pipes = new List<Stream> ();

		public Lan (int port, Func<Request, Reply> route, Func<string, bool> pipeAllowed)
		{
			listener = new TcpListener (IPAddress.Loopback, port);
			this.route = route;
			this.pipeAllowed = pipeAllowed;
		}

		public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

		public IPAddress Address => ((IPEndPoint)listener.LocalEndpoint).Address;

		public int PipeCount { get { lock (pipes) return pipes.Count; } }

		public void Start ()
		{
			listener.Start ();
			new Thread (() => {
				while (true) {
					var client = listener.AcceptTcpClient ();
					new Thread (() => Serve (client)) { IsBackground = true }.Start ();
				}
			}) { IsBackground = true }.Start ();
		}

		void Serve (TcpClient client)
		{
			using (client)
			using (var stream = client.GetStream ()) {
				try {
					int first = stream.ReadByte ();
					if (first == 0 && Files != null) {
						Files (new Prefixed (0, stream));
						return;
					}
					string line = first < 0 ? "" : (char)first + ReadLine (stream);
					if (string.IsNullOrEmpty (line))
						return;
					var parts = line.Split (' ');
					var headers = new Dictionary<string, string> (StringComparer.OrdinalIgnoreCase);
					for (string h = ReadLine (stream); !string.IsNullOrEmpty (h); h = ReadLine (stream)) {
						int colon = h.IndexOf (':');
						if (colon > 0)
							headers [h.Substring (0, colon).Trim ()] = h.Substring (colon + 1).Trim ();
					}
					if (headers.TryGetValue ("Upgrade", out var upgrade) && upgrade.Equals ("websocket", StringComparison.OrdinalIgnoreCase)) {
						Pipe (stream, parts [1].Trim ('/'), headers ["Sec-WebSocket-Key"]);
						return;
					}
					var request = Request.Parse (parts [0], parts [1]);
					if (headers.TryGetValue ("Content-Length", out var length) && int.Parse (length) > 0) {
						request.Body = ReadExactly (stream, int.Parse (length));
						if (!headers.TryGetValue ("Content-Type", out var type) || !type.Contains ("multipart"))
							request.AddForm (Encoding.UTF8.GetString (request.Body));
					}
					Reply reply;
					try {
						reply = route (request) ?? Reply.Missing;
					} catch (Exception e) {
						Console.Error.WriteLine ("phone: {0} {1}: {2}", request.Method, request.Path, e);
						reply = new Reply { Status = 500, Type = "text/plain", Body = Encoding.UTF8.GetBytes (e.Message) };
					}
					Console.Error.WriteLine ("phone: {0} {1} -> {2}", request.Method, request.Path, reply.Status);
					var head = Encoding.ASCII.GetBytes (string.Format ("HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\n{4}Connection: close\r\n\r\n",
						reply.Status, reply.Status == 200 ? "OK" : "Error", reply.Type, reply.Body.Length, reply.Headers));
					stream.Write (head, 0, head.Length);
					stream.Write (reply.Body, 0, reply.Body.Length);
				} catch (IOException) {
				}
			}
		}

		/// <summary>
		/// The device pipe (RFC 6455). The app sends "ping" as text and gets "pong"; a control ping gets
		/// its pong; what the phone has to tell goes out as text frames through Send.
		/// </summary>
		void Pipe (Stream stream, string token, string key)
		{
			if (!pipeAllowed (token)) {
				var no = Encoding.ASCII.GetBytes ("HTTP/1.1 403 Forbidden\r\nContent-Length: 0\r\nConnection: close\r\n\r\n");
				stream.Write (no, 0, no.Length);
				return;
			}
			string accept = Convert.ToBase64String (SHA1.Create ().ComputeHash (Encoding.ASCII.GetBytes (key + "258EAFA5-E914-47DA-95CA-C5AB0DC85B11")));
			var head = Encoding.ASCII.GetBytes ("HTTP/1.1 101 Switching Protocols\r\nUpgrade: websocket\r\nConnection: Upgrade\r\nSec-WebSocket-Accept: " + accept + "\r\n\r\n");
			lock (stream) {
				lock (pipes)
					pipes.Add (stream);
				stream.Write (head, 0, head.Length);
			}
			Console.Error.WriteLine ("phone: pipe open");
			try {
				while (true) {
					var b = ReadExactly (stream, 2);
					int opcode = b [0] & 0x0F;
					long length = b [1] & 0x7F;
					if (length >= 126) {
						var extended = ReadExactly (stream, length == 126 ? 2 : 8);
						length = 0;
						foreach (var x in extended)
							length = (length << 8) | x;
					}
					byte[] mask = (b [1] & 0x80) != 0 ? ReadExactly (stream, 4) : null;
					var payload = ReadExactly (stream, (int)length);
					for (int i = 0; mask != null && i < payload.Length; i++)
						payload [i] ^= mask [i % 4];
					if (opcode == 8) {
						Frame (stream, 8, new byte[0]);
						break;
					}
					if (opcode == 9)
						Frame (stream, 10, payload);
					else if (opcode == 1 && Encoding.UTF8.GetString (payload) == "ping")
						Frame (stream, 1, Encoding.UTF8.GetBytes ("pong"));
				}
			} catch (IOException) {
			} finally {
				lock (pipes)
					pipes.Remove (stream);
				Console.Error.WriteLine ("phone: pipe closed");
			}
		}

		/// <summary>Sends one text message to every open pipe; returns how many got it.</summary>
		public int Send (string text)
		{
			Stream[] open;
			lock (pipes)
				open = pipes.ToArray ();
			int sent = 0;
			foreach (var stream in open) {
				try {
					Frame (stream, 1, Encoding.UTF8.GetBytes (text));
					sent++;
				} catch (IOException) {
				}
			}
			return sent;
		}

		static void Frame (Stream stream, int opcode, byte[] payload)
		{
			var frame = new MemoryStream ();
			frame.WriteByte ((byte)(0x80 | opcode));
			if (payload.Length < 126) {
				frame.WriteByte ((byte)payload.Length);
			} else if (payload.Length < 65536) {
				frame.WriteByte (126);
				frame.WriteByte ((byte)(payload.Length >> 8));
				frame.WriteByte ((byte)payload.Length);
			} else {
				frame.WriteByte (127);
				for (int i = 7; i >= 0; i--)
					frame.WriteByte ((byte)((long)payload.Length >> (8 * i)));
			}
			frame.Write (payload, 0, payload.Length);
			lock (stream)
				stream.Write (frame.ToArray (), 0, (int)frame.Length);
		}

		static string ReadLine (Stream stream)
		{
			var line = new List<byte> ();
			for (int c = stream.ReadByte (); c >= 0 && c != '\n'; c = stream.ReadByte ())
				if (c != '\r')
					line.Add ((byte)c);
			return Encoding.UTF8.GetString (line.ToArray ());
		}

		static byte[] ReadExactly (Stream stream, int count)
		{
			var buffer = new byte[count];
			for (int read = 0; read < count;) {
				int n = stream.Read (buffer, read, count - read);
				if (n <= 0)
					throw new IOException ("closed");
				read += n;
			}
			return buffer;
		}
	}
}
