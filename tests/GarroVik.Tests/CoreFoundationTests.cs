extern alias CoreFoundationLibrary;
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Foundation;
using ICSharpCode.SharpZipLib.Zip;
using CoreFoundationLibrary::quameVik.CoreFoundation;
using Xunit;

namespace GarroVik.Tests
{
	using Http = CoreFoundationLibrary::quameVik.CoreFoundation.Http;

	// quameVik.CoreFoundation: formatting, folders, unzip and HTTP against a listener on 127.0.0.1.
	public class CoreFoundationTests
	{
		[Fact]
		public void FormatsDurationsAndFileSizes ()
		{
			Assert.Equal ("1:02:05", Utility.FormatDuration (3725));
			Assert.Equal ("00:02:05", Utility.FormatDuration (125));
			Assert.Equal ("0:00", Utility.FormatDuration (-1));
			Assert.Equal ("999 Bytes", Utility.FormatFileSize (999));
			Assert.Equal (string.Format ("{0:F2} MB", 2.5), Utility.FormatFileSize (2500000));
		}

		static string TempDir ()
		{
			var dir = Path.Combine (Path.GetTempPath (), "garrovik-test-" + Guid.NewGuid ().ToString ("N"));
			Directory.CreateDirectory (dir);
			return dir;
		}

		[Fact]
		public void CheckFolderCreatesEveryMissingLevel ()
		{
			var root = TempDir ();
			Assert.True (Folder.CheckFolder (root + "//a/b/c"));
			Assert.True (Directory.Exists (Path.Combine (root, "a/b/c")));
		}

		[Fact]
		public void UnzipWritesTheFilesAndSkipsEntriesOutsideTheTarget ()
		{
			var dir = TempDir ();
			var zip = Path.Combine (dir, "a.zip");
			using (var zos = new ZipOutputStream (File.Create (zip))) {
				foreach (var name in new [] { "docs/readme.txt", "../escape.txt" }) {
					zos.PutNextEntry (new ZipEntry (name));
					var bytes = Encoding.UTF8.GetBytes ("hello " + name);
					zos.Write (bytes, 0, bytes.Length);
				}
			}
			var target = Path.Combine (dir, "out");
			Assert.Equal (1, Utility.unzip (zip, target));
			Assert.Equal ("hello docs/readme.txt", File.ReadAllText (Path.Combine (target, "docs/readme.txt")));
			Assert.False (File.Exists (Path.Combine (dir, "escape.txt")));
		}

		// Serves each request once: the body of a POST is echoed back, a GET gets "payload", and a path
		// "missing" gets 404 with a short page.
		static string Serve (out HttpListener listener)
		{
			var free = new TcpListener (IPAddress.Loopback, 0);
			free.Start ();
			var port = ((IPEndPoint)free.LocalEndpoint).Port;
			free.Stop ();
			var prefix = "http://127.0.0.1:" + port + "/";
			var http = new HttpListener ();
			http.Prefixes.Add (prefix);
			http.Start ();
			listener = http;
			new Thread (() => {
				while (http.IsListening) {
					HttpListenerContext ctx;
					try { ctx = http.GetContext (); } catch (Exception) { return; }
					byte [] body;
					if (ctx.Request.HttpMethod == "POST")
						using (var ms = new MemoryStream ()) { ctx.Request.InputStream.CopyTo (ms); body = ms.ToArray (); }
					else
						body = Encoding.UTF8.GetBytes ("payload");
					if (ctx.Request.Url.AbsolutePath == "/missing") {
						ctx.Response.StatusCode = 404;
						body = Encoding.UTF8.GetBytes ("not found");
					}
					ctx.Response.ContentLength64 = body.Length;
					ctx.Response.OutputStream.Write (body, 0, body.Length);
					ctx.Response.Close ();
				}
			}) { IsBackground = true }.Start ();
			return prefix;
		}

		[Fact]
		public void HttpDownloadsAndPostsToTheServer ()
		{
			HttpListener listener;
			var url = Serve (out listener);
			try {
				var file = Path.Combine (TempDir (), "f.bin");
				Assert.True (Http.GetInstance ().DownloadFileForSync (url + "file", file));
				Assert.Equal ("payload", File.ReadAllText (file));

				NSError error;
				Assert.Equal ("name=value", Http.GetInstance ().HttpPostData (url + "post", "name=value", 10, out error));
				Assert.Null (error);
			} finally {
				listener.Stop ();
			}
		}

		[Fact]
		public void HttpPostAndDownloadReportAnUnreachableServer ()
		{
			HttpListener listener;
			var url = Serve (out listener);
			listener.Stop ();
			NSError error;
			var text = Http.GetInstance ().HttpPostData (url, "x", 5, out error);
			Assert.NotNull (error);
			Assert.Equal (error.ToString (), text);

			var file = Path.Combine (TempDir (), "f.bin");
			File.WriteAllText (file, "old");
			Assert.False (Http.GetInstance ().DownloadFileForSync (url + "file", file));
			Assert.Equal ("old", File.ReadAllText (file));
		}

		[Fact]
		public void DownloadDelegateSavesTheBodyToItsFile ()
		{
			HttpListener listener;
			var url = Serve (out listener);
			try {
				var file = Path.Combine (TempDir (), "d.bin");
				var done = new ManualResetEventSlim ();
				ulong received = 0;
				var handler = new NSHttpDelegate (file, url, 0);
				handler.OnHttpDownloadHandler = args => {
					received = args.receivedLength;
					if (File.Exists (file))
						done.Set ();
				};
				new NSUrlConnection (new NSUrlRequest (new NSUrl (url)), handler, true);
				Assert.True (done.Wait (10000));
				Assert.Equal (7UL, received);
				Assert.Equal ("payload", File.ReadAllText (file));
			} finally {
				listener.Stop ();
			}
		}

		[Fact]
		public void DownloadDelegateReportsANotFoundAndWritesNoFile ()
		{
			HttpListener listener;
			var url = Serve (out listener);
			try {
				var file = Path.Combine (TempDir (), "d.bin");
				var done = new ManualResetEventSlim ();
				var status = NSHttpDownloadStatus.kUnknow;
				var handler = new NSHttpDelegate (file, url + "missing", 0);
				handler.OnHttpDownloadHandler = args => {
					status = args.DownloadStatus;
					if (status == NSHttpDownloadStatus.kFailedWithError || status == NSHttpDownloadStatus.kFinishedloadingSuccess)
						done.Set ();
				};
				new NSUrlConnection (new NSUrlRequest (new NSUrl (url + "missing")), handler, true);
				Assert.True (done.Wait (10000));
				Assert.Equal (NSHttpDownloadStatus.kFailedWithError, status);
				Assert.False (File.Exists (file));
			} finally {
				listener.Stop ();
			}
		}
	}
}
