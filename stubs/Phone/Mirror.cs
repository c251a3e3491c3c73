// Stand-in for the Android phone's mirror service, as the app's mirror screen asks for it: the start of the
// mirror over the pipe or over the stream, the virtual display over the stream, the camera over the stream or
// the pipe (the stream itself is the native stand-in's, which starts none), and the screenshot that the phone
// puts up for the app to fetch (a blank PNG of the phone's screen size).
// Not the phone's own code.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Phone
{
	partial class Program
	{
		static void AddMirrorRoutes ()
		{
			// A start answers AirMirror.startMirror: result 0 (OK), the mirror service's version and its add-on state.
			// The stream's start must name the stream's servers (turn and mqtt) that the app got from the server.
			routes ["/sdctl/airmirror/start_web_airmirror"] = r => MirrorStarted ();
			routes ["/sdctl/webrtc/start_webrtc"] = r => r ["turn"].Length == 0 || r ["mqtt"].Length == 0 ? Reply.Json (new JObject { ["result"] = 16 }) : MirrorStarted ();
			// The virtual display over the stream (AirMirror.Init_Stream_VDS), which must name the stream's servers:
			// result 0 (VDSResultEnum.Ok), else 15 (InitVDSFail). The phone's user then answers the phone's prompt
			// (vds_allowed of phone.json), told over the pipe as the command vds/init with status 1 (allowed) or 0,
			// as AirSocket.OnParseFormatCommand reads it (its data, ack and device are those of RecvMsg's module below).
			routes ["/sdctl/webrtc/init_vds"] = r => {
				if (r ["mqtt_url"].Length == 0 || r ["turn_url"].Length == 0)
					return Reply.Json (new JObject { ["result"] = 15 });
				Console.Error.WriteLine ("phone: virtual display asked");
				Tell (ValueModule, "vds/init", new JObject { ["status"] = (bool)phone ["mirror"] ["vds_allowed"] ? 1 : 0 });
				return Reply.Json (new JObject { ["result"] = 0 });
			};
			// The camera over the stream (AirMirror.Init_Stream_Camera), which must name the stream's servers, and over
			// the pipe (AirMirror.StartCamera, which reads only that the phone answered): result 1 (CameraResultEnum.Ok)
			// when the phone's user lets the app use the camera (camera_allowed of phone.json), else 7 (UnPermission);
			// 5 (CameraFail) when the stream's servers are missing. The mirror's close stops an open camera
			// (AirMirror.StopCamera): result 1 when it was open, else 0.
			routes ["/sdctl/webrtc/init_camera"] = r => r ["mqtt_url"].Length == 0 || r ["turn_url"].Length == 0 ? Reply.Json (new JObject { ["result"] = 5 }) : Camera ("camera asked over the stream");
			routes ["/sdctl/camera/start"] = r => Camera ("camera started");
			routes ["/sdctl/camera/stop"] = r => {
				Console.Error.WriteLine ("phone: camera stopped");
				var reply = Reply.Json (new JObject { ["result"] = cameraOpen ? 1 : 0 });
				cameraOpen = false;
				return reply;
			};
			// The screenshot: the phone answers the picture's address, which the app then downloads.
			routes ["/sdctl/comm/screenshotbyserver"] = r => Reply.Json (new JObject { ["url"] = string.Format ("http://127.0.0.1:{0}/sdctl/comm/screen.png?__token={1}", lan.Port, r ["__token"]) });
			routes ["/sdctl/webrtc/screenshotbyserver"] = routes ["/sdctl/comm/screenshotbyserver"];
			routes ["/sdctl/comm/screen.png"] = r => Reply.Bytes (BlankPng ((int)phone ["screen"] ["width"], (int)phone ["screen"] ["height"]), "image/png");
		}

		// The module of RecvMsg whose handler takes the data, the ack and the device; the app holds it only as this placeholder.
		const string ValueModule = "STR_459206";

		static bool cameraOpen;

		static Reply Camera (string what)
		{
			cameraOpen = (bool)phone ["mirror"] ["camera_allowed"];
			Console.Error.WriteLine ("phone: {0}{1}", what, cameraOpen ? "" : ", not allowed");
			return Reply.Json (new JObject { ["result"] = cameraOpen ? 1 : 7 });
		}

		static Reply MirrorStarted ()
		{
			Console.Error.WriteLine ("phone: mirror started");
			return Reply.Json (new JObject { ["result"] = 0, ["version"] = phone ["mirror"] ["version"], ["addon"] = phone ["mirror"] ["addon"] });
		}
	
		/// <summary>A black grey-scale PNG (8 bits, no filter) of the size.</summary>
		static byte[] BlankPng (int width, int height)
		{
			var raw = new byte[(width + 1) * height];
			var zlib = new MemoryStream ();
			zlib.WriteByte (0x78);
			zlib.WriteByte (0x9C);
			using (var deflate = new DeflateStream (zlib, CompressionMode.Compress, true))
				deflate.Write (raw, 0, raw.Length);
			uint a = 1, b = 0;
			foreach (var x in raw) {
				a = (a + x) % 65521;
				b = (b + a) % 65521;
			}
			BigEndian (zlib, b << 16 | a);
			var png = new MemoryStream ();
			png.Write (new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			var header = new MemoryStream ();
			BigEndian (header, (uint)width);
			BigEndian (header, (uint)height);
			header.Write (new byte[] { 8, 0, 0, 0, 0 }, 0, 5);
			Chunk (png, "IHDR", header.ToArray ());
			Chunk (png, "IDAT", zlib.ToArray ());
			Chunk (png, "IEND", new byte[0]);
			return png.ToArray ();
		}

		static void BigEndian (Stream s, uint value) => s.Write (new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value }, 0, 4);

		static void Chunk (Stream png, string type, byte[] data)
		{
			var body = Encoding.ASCII.GetBytes (type);
			Array.Resize (ref body, 4 + data.Length);
			data.CopyTo (body, 4);
			uint crc = 0xFFFFFFFF;
			foreach (var x in body) {
				crc ^= x;
				for (int k = 0; k < 8; k++)
					crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			BigEndian (png, (uint)data.Length);
			png.Write (body, 0, body.Length);
			BigEndian (png, ~crc);
		}
	}
}
