/*
 * Carries one received screen frame and its metadata as event data. The byte-array constructor
 * parses a packet: the first byte may pick the image mode, a fixed-size text header of bracketed
 * key fields fills geometry, rotation, quality and message fields, and the bytes after the header
 * become ImageData. The Image getter turns whichever image source is present into an NSImage on
 * demand, and Dispose releases the native objects held.
 */
namespace GarroVik
{
	using System;
	using System.Text;
	using AppKit;
	using CoreGraphics;
	using Foundation;
	using Serilog;

	public class AirMirrorScreenshotArgs : EventArgs
	{
		/// <summary>
		/// Explicitly set image; when null, Image falls back to CGImage and then to ImageData.
		/// </summary>
		private NSImage image;

		private CGImage cGImage;

		public bool IsNewWebRTC;

		public string PathImage = string.Empty;

		/// <summary>
		/// Returns the stored image if set, otherwise builds a new NSImage from CGImage sized by
		/// ImageSize, or decodes ImageData; fallback results are created on every call and not kept
		/// in the field.
		/// </summary>
		public NSImage Image
		{
			get
			{
				if (this.image != null)
				{
					return this.image;
				}
				else if (this.CGImage != null)
				{
					return new NSImage(this.CGImage, this.ImageSize);
				}
				else
				{
					return AirMirrorScreenshotArgs.ToImage(this.ImageData);
				}
			}

			set
			{
				this.image = value;
			}
		}

		public CGImage CGImage
		{
			get
			{
				return this.cGImage;
			}

			set
			{
				this.cGImage = value;
			}
		}

		/// <summary>
		/// Returns null for null or empty data, and logs a warning and returns null if the NSImage
		/// constructor throws.
		/// </summary>
		public static NSImage ToImage(NSData data)
		{
			NSImage nSImage = null;

			try
			{
				if (data != null && data.Length > (nuint)0)
				{
					nSImage = new NSImage(data);
				}
			}
			catch (Exception)
			{
				Log.Warning(data.ToString(), new object[] { "回到更新具体 JPEG 错误" });
			}

			return nSImage;
		}

		public AirMirrorScreenshotArgs()
		{
		}

		public void Dispose()
		{
			// Each reference is nulled after disposal, so a second call skips it.
			using (new NSAutoreleasePool())
			{
				if (this.ImageData != null)
				{
					this.ImageData.Dispose();
					this.ImageData = null;
				}

				if (this.CGImage != null)
				{
					this.CGImage.Dispose();
					this.CGImage = null;
				}

				// By now CGImage and ImageData are null, so the getter yields only an explicitly
				// set image, or null.
				if (this.Image != null)
				{
					this.Image.Dispose();
					this.Image = null;
				}
			}
		}

		/// <summary>
		/// Terminators of a header value; a value is cut at the first of these found after its key.
		/// </summary>
		private readonly char[] paramNameEndChars = new char[] { ',', ']' };

		private bool isFirst;

		private CGSize imageSize;

		private NSData imageData;

		private CGRect displayRect;

		private CGRect realScreenRect;

		private bool fromStream;

		private int dataLength;

		private bool lockScreen;

		private long frames;

		private string deviceID;

		private ScreenRotationEnum rotation;

		private ScreenRotationEnum screenRotation;

		private int scale;

		private int flag;

		private int msgId;

		private int currentConnect;

		private AirFeatureTypeEnum imageMode;

		private AirMirrorQualityEnum quality;

		private string info;

		private bool hasChangedQuality;

		public bool IsFirst
		{
			get
			{
				return this.isFirst;
			}

			set
			{
				this.isFirst = value;
			}
		}

		public CGSize ImageSize
		{
			get
			{
				return this.imageSize;
			}

			set
			{
				this.imageSize = value;
			}
		}

		public NSData ImageData
		{
			get
			{
				return this.imageData;
			}

			set
			{
				this.imageData = value;
			}
		}

		public CGRect DisplayRect
		{
			get
			{
				return this.displayRect;
			}

			set
			{
				this.displayRect = value;
			}
		}

		public CGRect RealScreenRect
		{
			get
			{
				return this.realScreenRect;
			}

			set
			{
				this.realScreenRect = value;
			}
		}

		public bool FromStream
		{
			get
			{
				return this.fromStream;
			}

			set
			{
				this.fromStream = value;
			}
		}

		public int DataLength
		{
			get
			{
				return this.dataLength;
			}

			set
			{
				this.dataLength = value;
			}
		}

		public bool LockScreen
		{
			get
			{
				return this.lockScreen;
			}

			set
			{
				this.lockScreen = value;
			}
		}

		public long Frames
		{
			get
			{
				return this.frames;
			}

			set
			{
				this.frames = value;
			}
		}

		public string DeviceID
		{
			get
			{
				return this.deviceID;
			}

			set
			{
				this.deviceID = value;
			}
		}

		public ScreenRotationEnum Rotation
		{
			get
			{
				return this.rotation;
			}

			set
			{
				this.rotation = value;
			}
		}

		public ScreenRotationEnum ScreenRotation
		{
			get
			{
				return this.screenRotation;
			}

			set
			{
				this.screenRotation = value;
			}
		}

		public int Scale
		{
			get
			{
				return this.scale;
			}

			set
			{
				this.scale = value;
			}
		}

		public int Flag
		{
			get
			{
				return this.flag;
			}

			set
			{
				this.flag = value;
			}
		}

		public int MsgId
		{
			get
			{
				return this.msgId;
			}

			set
			{
				this.msgId = value;
			}
		}

		public int CurrentConnect
		{
			get
			{
				return this.currentConnect;
			}

			set
			{
				this.currentConnect = value;
			}
		}

		public AirFeatureTypeEnum ImageMode
		{
			get
			{
				return this.imageMode;
			}

			set
			{
				this.imageMode = value;
			}
		}

		public AirMirrorQualityEnum Quality
		{
			get
			{
				return this.quality;
			}

			set
			{
				this.quality = value;
			}
		}

		public string Info
		{
			get
			{
				return this.info;
			}

			set
			{
				this.info = value;
			}
		}

		public bool HasChangedQuality
		{
			get
			{
				return this.hasChangedQuality;
			}

			set
			{
				this.hasChangedQuality = value;
			}
		}

		/// <summary>
		/// Finds key b in header a and parses the text between the key and the next ',' or ']'.
		/// Example: in "a:[1080],b:[1920]" with key "a:[", the key is at 0, the first ']' at 7, the
		/// start moves to 3, and "1080" is parsed. Returns 0 when the key is absent or the value is
		/// empty.
		/// </summary>
		private int GetIntParam(string a, string b)
		{
			int num = 0;
			int num2 = a.IndexOf(b, StringComparison.Ordinal);

			if (num2 != -1)
			{
				int num3 = a.IndexOfAny(this.paramNameEndChars, num2);
				num2 += b.Length;

				if (num3 > num2)
				{
					num = LocalizationExtensions.ToInt32(a.Substring(num2, num3 - num2));
				}
			}

			return num;
		}

		/// <summary>
		/// Same lookup as GetIntParam, returning the raw text or an empty string.
		/// </summary>
		private string GetStringParam(string a, string b)
		{
			string text = string.Empty;
			int num = a.IndexOf(b, StringComparison.Ordinal);

			if (num != -1)
			{
				int num2 = a.IndexOfAny(this.paramNameEndChars, num);
				num += b.Length;

				if (num2 > num)
				{
					text = a.Substring(num, num2 - num);
				}
			}

			return text;
		}

		/// <summary>
		/// Any exception is caught and logged, leaving fields parsed so far set and the rest at
		/// defaults.
		/// </summary>
		public AirMirrorScreenshotArgs(AirFeatureTypeEnum mode, byte[] data)
		{
			try
			{
				using (new NSAutoreleasePool())
				{
					// num counts leading marker bytes and num2 is the header length; the payload
					// starts at num + num2.
					int num = 0;
					int num2 = 128;
					byte b = data[0];
					// A first byte of 16 or 32 is a one-byte marker that is skipped; any other
					// first byte sets AirMirror and is read as part of the header.
					if (b != 16)
					{
						switch (b)
						{
							case 32:
								num = 1;
								this.ImageMode = AirFeatureTypeEnum.Camera;
								break;
							default:
								this.ImageMode = AirFeatureTypeEnum.AirMirror;
								break;
						}
					}
					else
					{
						num = 1;
						this.ImageMode = AirFeatureTypeEnum.VirtualDisplay;
					}

					// The mode argument, not the first byte, decides whether a header exists: in
					// Camera mode the whole rest of the packet is payload.
					if (mode == AirFeatureTypeEnum.Camera)
					{
						this.DataLength = data.Length - num;
						num2 = 0;
					}
					else
					{
						// Packets shorter than the header size give no header fields, so
						// DataLength stays 0 and no payload is copied.
						string text = (data.Length < num2) ? string.Empty : Encoding.UTF8.GetString(data, num, num2);

						if (text.Length > 0)
						{
							int num3 = GetIntParam(text, "a:[");
							int num4 = GetIntParam(text, "b:[");
							int num5 = GetIntParam(text, "c:[");
							int num6 = GetIntParam(text, "d:[");
							int num7 = GetIntParam(text, "e:[");
							int num8 = GetIntParam(text, "f:[");

							this.DisplayRect = new CGRect(num5, num6, num7, num8);
							// a and b give the real screen size, each falling back to e or f when
							// zero. Example: a=0, b=0, e=720, f=1280 gives 720 x 1280 at the
							// origin.
							this.RealScreenRect = new CGRect(0, 0, (num3 != 0) ? num3 : num7, (num4 != 0) ? num4 : num8);

							this.MsgId = GetIntParam(text, "g:[");
							// IsFirst is taken from the header's g value, before the override
							// below.
							this.IsFirst = (this.MsgId == 1);
							this.DataLength = GetIntParam(text, "h:[");
							this.ScreenRotation = (ScreenRotationEnum)GetIntParam(text, "j:[");
							this.Rotation = this.ScreenRotation;
							this.Quality = (AirMirrorQualityEnum)GetIntParam(text, "i:[");
							this.Scale = GetIntParam(text, "k:[");
							this.Flag = GetIntParam(text, "l:[");

							// Zero width and height replace MsgId with 99 unless it is 11.
							if (num7 == 0 && num8 == 0 && this.MsgId != 11)
							{
								this.MsgId = 99;
							}
						}
					}

					// The payload is copied only if its declared length is positive and fits after
					// the offset. Example: a 1129-byte packet with num=1 and num2=128 leaves 1000
					// bytes, so h=1000 fills ImageData and h=1001 leaves it null.
					if (this.DataLength > 0 && this.DataLength <= data.Length - (num + num2))
					{
						byte[] destinationArray = new byte[this.DataLength];
						Array.Copy(data, num + num2, destinationArray, 0, this.DataLength);
						this.ImageData = NSData.FromArray(destinationArray);
						Array.Clear(destinationArray, 0, destinationArray.Length);
						destinationArray = null;
					}

					Log.Debug("接收屏幕截图:Msg,Rect,Data,Rotation,Scale,Flag,Mode,Quality：{Msg}-{R}-{D}-{Rotation}-{Scale}-{Flag}-{Mode}-{Quality}", new object[]
					{
						this.MsgId,
						this.DisplayRect,
						this.DataLength,
						this.Rotation,
						this.Scale,
						this.Flag,
						mode,
						this.Quality
					});
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "解析截图数据时发生异常", new object[0]);
			}
		}
	}
}
