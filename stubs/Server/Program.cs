// Stand-in for the vendor's server (sign-in, the account and its phones, the push channel and the
// calls of the app's jobs). It is not the vendor's server and shares no code with the app: it is an
// HTTP proxy on 127.0.0.1 that the app reaches through http_proxy, and answers each request by its
// host and path from the state in Routes (seeded from data.json). The push channel is a WebSocket
// on the same port, asked for directly (no_proxy covers 127.0.0.1). An https host is reached by
// CONNECT: the tunnel is served as that host, with a certificate for it signed by the stand-in's own
// CA (made once, kept beside the exe as ca.key and ca.pem; the run adds ca.pem to Mono's trust store
// with `cert-sync --user`).
//   mono Server.exe <port> <phonePort>      (then typed commands on stdin; see Main)
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Mono.Security.X509;
using Mono.Security.X509.Extensions;
using X509Certificate2 = System.Security.Cryptography.X509Certificates.X509Certificate2;

namespace Server
{
	public class Request
	{
		public string Method, Host, Path, Query;
		public Dictionary<string, string> Headers = new Dictionary<string, string> (StringComparer.OrdinalIgnoreCase);
		public byte[] Body = new byte[0];

		// A field of the query, or of a form body.
		public string this [string name] {
			get {
				foreach (var part in (Query + "&" + Encoding.UTF8.GetString (Body)).Split ('&')) {
					int eq = part.IndexOf ('=');
					if (eq > 0 && Uri.UnescapeDataString (part.Substring (0, eq)) == name)
						return Uri.UnescapeDataString (part.Substring (eq + 1).Replace ('+', ' '));
				}
				return null;
			}
		}
	}

	public static class Program
	{
		public static int Port;

		public static void Main (string[] args)
		{
			Port = int.Parse (args [0]);
			string dir = AppDomain.CurrentDomain.BaseDirectory;
			Routes.Load (Path.Combine (dir, "data.json"), args.Length > 1 ? int.Parse (args [1]) : 0);
			LoadCa (dir);
			var listener = new TcpListener (IPAddress.Loopback, Port);
			listener.Start ();
			new Thread (() => {
				while (true) {
					var client = listener.AcceptTcpClient ();
					new Thread (() => Serve (client)) { IsBackground = true }.Start ();
				}
			}) { IsBackground = true }.Start ();
			Console.WriteLine ("listening " + Port);
			Console.Out.Flush ();
			// Typed commands, one a line, each answered with one line: `kickout <account> password|elsewhere`.
			string line;
			while ((line = Console.ReadLine ()) != null) {
				var words = line.Split (new [] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
				Console.WriteLine (words.Length == 3 && words [0] == "kickout" ? Routes.Kickout (words [1], words [2]) : "unknown " + line);
				Console.Out.Flush ();
			}
			// The end of the input stops the server at once: Mono's shutdown would fail on the thread that waits in Accept.
			Environment.Exit (0);
		}

		static void Serve (TcpClient client)
		{
			try {
				using (client)
					Serve (client.GetStream ());
			} catch (IOException) {
			} catch (Exception e) {
				Console.Error.WriteLine (e);
			}
		}

		// Requests on one connection, one after another.
		static void Serve (Stream stream)
		{
			while (true) {
				var req = ReadRequest (stream);
				if (req == null)
					return;
				if (req.Method == "CONNECT") {
					Write (stream, "HTTP/1.1 200 Connection established\r\n\r\n");
					var tls = new SslStream (stream);
					tls.AuthenticateAsServer (CertificateFor (req.Path.Split (':') [0]), false, SslProtocols.Tls12, false);
					Serve (tls);
					return;
				}
				if (req.Headers.ContainsKey ("Sec-WebSocket-Key")) {
					Push.Serve (stream, req);
					return;
				}
				byte[] body;
				string type;
				int status = Routes.Handle (req, out body, out type);
				Console.Error.WriteLine ("{0} {1}{2} -> {3}", req.Method, req.Host, req.Path, status);
				Write (stream, string.Format ("HTTP/1.1 {0} {1}\r\nContent-Type: {2}\r\nContent-Length: {3}\r\n\r\n",
					status, status == 200 ? "OK" : "Not Found", type, body.Length));
				stream.Write (body, 0, body.Length);
				stream.Flush ();
			}
		}

		// The CA's name carries its key's id, so that a CA made anew (a new clone) never shares its name, and so its
		// subject hash in Mono's trust store, with one that an earlier run trusted.
		static string CaName => "CN=Server stand-in CA " + BitConverter.ToString (SHA1.Create ().ComputeHash (key.ExportParameters (false).Modulus), 0, 4).Replace ("-", "");
		static readonly RSACryptoServiceProvider key = new RSACryptoServiceProvider (2048);
		static readonly Dictionary<string, X509Certificate2> certificates = new Dictionary<string, X509Certificate2> ();

		// The CA's key (also the key of every host's certificate), made on the first start.
		static void LoadCa (string dir)
		{
			string keyFile = Path.Combine (dir, "ca.key");
			if (File.Exists (keyFile)) {
				key.FromXmlString (File.ReadAllText (keyFile));
				return;
			}
			var ca = Sign (CaName.Substring (3), null);
			File.WriteAllText (Path.Combine (dir, "ca.pem"), "-----BEGIN CERTIFICATE-----\n" +
				Convert.ToBase64String (ca, Base64FormattingOptions.InsertLineBreaks) + "\n-----END CERTIFICATE-----\n");
			File.WriteAllText (keyFile, key.ToXmlString (true));
		}

		// A certificate for the host (the CA's own when host is null), signed by the CA.
		static byte[] Sign (string name, string host)
		{
			var builder = new X509CertificateBuilder (3) {
				SerialNumber = Guid.NewGuid ().ToByteArray (), IssuerName = CaName, SubjectName = "CN=" + name,
				NotBefore = DateTime.UtcNow.AddDays (-1), NotAfter = DateTime.UtcNow.AddYears (10), SubjectPublicKey = key, Hash = "SHA256"
			};
			builder.Extensions.Add (host == null ? new BasicConstraintsExtension { CertificateAuthority = true }
				: new SubjectAltNameExtension (null, new [] { host }, null, null));
			return builder.Sign (key);
		}

		static X509Certificate2 CertificateFor (string host)
		{
			lock (certificates) {
				X509Certificate2 certificate;
				if (!certificates.TryGetValue (host, out certificate)) {
					var pfx = new PKCS12 { Password = "-" };
					pfx.AddCertificate (new X509Certificate (Sign (host, host)));
					pfx.AddPkcs8ShroudedKeyBag (key);
					certificates [host] = certificate = new X509Certificate2 (pfx.GetBytes (), "-");
				}
				return certificate;
			}
		}

		static Request ReadRequest (Stream stream)
		{
			string line = ReadLine (stream);
			if (string.IsNullOrEmpty (line))
				return null;
			var parts = line.Split (' ');
			var req = new Request { Method = parts [0] };
			string target = parts [1];
			while ((line = ReadLine (stream)) != "") {
				int colon = line.IndexOf (':');
				req.Headers [line.Substring (0, colon)] = line.Substring (colon + 1).Trim ();
			}
			if (target.StartsWith ("http", StringComparison.Ordinal)) {
				var uri = new Uri (target);
				req.Host = uri.Authority;
				target = uri.PathAndQuery;
			} else if (req.Headers.ContainsKey ("Host")) {
				req.Host = req.Headers ["Host"];
			}
			int q = target.IndexOf ('?');
			req.Path = q < 0 ? target : target.Substring (0, q);
			req.Query = q < 0 ? "" : target.Substring (q + 1);
			string length;
			if (req.Headers.TryGetValue ("Content-Length", out length)) {
				req.Body = ReadBytes (stream, int.Parse (length));
			} else if (req.Headers.TryGetValue ("Transfer-Encoding", out length) && length == "chunked") {
				var body = new MemoryStream ();
				int size;
				while ((size = Convert.ToInt32 (ReadLine (stream).Split (';') [0], 16)) > 0) {
					var chunk = ReadBytes (stream, size);
					body.Write (chunk, 0, size);
					ReadLine (stream);
				}
				ReadLine (stream);
				req.Body = body.ToArray ();
			}
			return req;
		}

		public static string ReadLine (Stream stream)
		{
			var bytes = new List<byte> ();
			int b;
			while ((b = stream.ReadByte ()) >= 0 && b != '\n')
				if (b != '\r')
					bytes.Add ((byte)b);
			if (b < 0 && bytes.Count == 0)
				return null;
			return Encoding.UTF8.GetString (bytes.ToArray ());
		}

		public static byte[] ReadBytes (Stream stream, int count)
		{
			var bytes = new byte[count];
			for (int read = 0, n; read < count; read += n)
				if ((n = stream.Read (bytes, read, count - read)) <= 0)
					throw new IOException ("closed");
			return bytes;
		}

		public static void Write (Stream stream, string text)
		{
			var bytes = Encoding.UTF8.GetBytes (text);
			stream.Write (bytes, 0, bytes.Length);
			stream.Flush ();
		}
	}
}
