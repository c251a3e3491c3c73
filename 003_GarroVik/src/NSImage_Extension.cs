using System;
using System.IO;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
	/// <summary>
	/// Loading images from the app's resources, files and data, and checking them.
	/// </summary>
	public static class NSImage_Extension
	{
		/// <summary>
		/// The resource image of that name (ResourcesHelper.GetImage).
		/// </summary>
		public static NSImage LocalImage(this string name)
		{
			return ResourcesHelper.GetImage(name);
		}

		/// <summary>
		/// The resource gif of that name, the @2x one on a Retina screen when hdImage.
		/// </summary>
		public static NSImage LocalGifImage(this string name, bool hdImage = true)
		{
			return ResourcesHelper.GetResourceGifImage(name, hdImage);
		}

		/// <summary>
		/// The image in a file, or null when there is no such file. With lazy the image keeps
		/// the file's name; otherwise the bytes are read now, so a file that is written again
		/// later (an avatar) does not change the image.
		/// </summary>
		public static NSImage ToImage(this string file, bool lazy = true)
		{
			NSImage image = null;
			try
			{
				if (!string.IsNullOrEmpty(file) && File.Exists(file))
				{
					image = lazy ? new NSImage(file) : new NSImage(NSData.FromArray(File.ReadAllBytes(file)));
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "ToImage {0}", file);
			}
			return image;
		}

		/// <summary>
		/// The image in data, or null for empty data or when it does not decode; from names the
		/// caller in the log.
		/// </summary>
		public static NSImage ToImage(this NSData data, string from)
		{
			NSImage image = null;
			try
			{
				if (data != null && data.Length > 0)
				{
					image = new NSImage(data);
				}
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "ToImage from {0}", from);
			}
			return image;
		}

		/// <summary>
		/// True when the file exists and starts like a PNG, JPEG, GIF, BMP, TIFF, ICNS or WebP
		/// image; a partly written file or an error page saved as an avatar is not valid.
		/// </summary>
		public static bool IsValidImageFile(this string file)
		{
			try
			{
				if (string.IsNullOrEmpty(file) || !File.Exists(file))
				{
					return false;
				}
				byte[] head = new byte[12];
				int count;
				using (var stream = File.OpenRead(file))
				{
					count = stream.Read(head, 0, head.Length);
				}
				if (count >= 8 && head[0] == 0x89 && head[1] == 'P' && head[2] == 'N' && head[3] == 'G')
				{
					return true;
				}
				if (count >= 3 && head[0] == 0xFF && head[1] == 0xD8 && head[2] == 0xFF)
				{
					return true;
				}
				if (count >= 4 && head[0] == 'G' && head[1] == 'I' && head[2] == 'F' && head[3] == '8')
				{
					return true;
				}
				if (count >= 2 && head[0] == 'B' && head[1] == 'M')
				{
					return true;
				}
				if (count >= 4 && ((head[0] == 'I' && head[1] == 'I' && head[2] == 42 && head[3] == 0) || (head[0] == 'M' && head[1] == 'M' && head[2] == 0 && head[3] == 42)))
				{
					return true;
				}
				if (count >= 4 && head[0] == 'i' && head[1] == 'c' && head[2] == 'n' && head[3] == 's')
				{
					return true;
				}
				return count >= 12 && head[0] == 'R' && head[1] == 'I' && head[2] == 'F' && head[3] == 'F' && head[8] == 'W' && head[9] == 'E' && head[10] == 'B' && head[11] == 'P';
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "IsValidImageFile {0}", file);
				return false;
			}
		}

		/// <summary>
		/// True for an image that is there and has a size.
		/// </summary>
		public static bool IsValid(this NSImage image)
		{
			return image != null && image.Size.Width > 0 && image.Size.Height > 0;
		}

		public static bool Invalid(this NSImage image)
		{
			return !IsValid(image);
		}

		/// <summary>
		/// Writes the image to path as a JPEG; false when it could not be written.
		/// </summary>
		public static bool SaveAsJpg(this NSImage image, string path)
		{
			var imageRep = new NSBitmapImageRep(NSData.FromData(image.AsTiff()));
			var data = imageRep.RepresentationUsingTypeProperties(NSBitmapImageFileType.Jpeg, new NSDictionary());
			if (data == null)
				return false;
			NSError err;
			return data.Save(path, true, out err) && err == null;
		}

		/// <summary>
		/// Writes the image to path as a PNG; false when it could not be written.
		/// </summary>
		public static bool SaveAsPng(this NSImage image, string path)
		{
			var imageRep = new NSBitmapImageRep(NSData.FromData(image.AsTiff()));
			var data = imageRep.RepresentationUsingTypeProperties(NSBitmapImageFileType.Png, new NSDictionary());
			if (data == null)
				return false;
			NSError err;
			return data.Save(path, true, out err) && err == null;
		}

		/// <summary>
		/// A button background of the given width from image: its left and right caps are drawn
		/// as they are and the middle is stretched between them.
		/// </summary>
		public static NSImage GetThreePartImage(this NSImage image, nfloat width, nfloat leftCap, nfloat rightCap)
		{
			if (!IsValid(image))
			{
				return image;
			}
			nfloat height = image.Size.Height;
			nfloat imageWidth = image.Size.Width;
			var result = new NSImage(new CGSize(width, height));
			result.LockFocus();
			image.DrawInRect(new CGRect(0, 0, leftCap, height), new CGRect(0, 0, leftCap, height), NSCompositingOperation.SourceOver, 1);
			image.DrawInRect(new CGRect(leftCap, 0, width - leftCap - rightCap, height), new CGRect(leftCap, 0, imageWidth - leftCap - rightCap, height), NSCompositingOperation.SourceOver, 1);
			image.DrawInRect(new CGRect(width - rightCap, 0, rightCap, height), new CGRect(imageWidth - rightCap, 0, rightCap, height), NSCompositingOperation.SourceOver, 1);
			result.UnlockFocus();
			return result;
		}

		/// <summary>
		/// As above, with the caps given as "left,top,right,bottom", e.g. "12,0,12,0".
		/// </summary>
		public static NSImage GetThreePartImage(this NSImage image, nfloat width, string split)
		{
			string[] parts = (split ?? string.Empty).Split(',');
			float leftCap = 0;
			float rightCap = 0;
			if (parts.Length > 0)
			{
				float.TryParse(parts[0], out leftCap);
			}
			if (parts.Length > 2)
			{
				float.TryParse(parts[2], out rightCap);
			}
			return GetThreePartImage(image, width, leftCap, rightCap);
		}

		/// <summary>
		/// A background of the frame's size from image: its four corners are drawn as they are,
		/// its edges and middle are stretched; the caps are given as "left,top,right,bottom".
		/// </summary>
		public static NSImage GetNinePartImage(this NSImage image, CGRect frame, string split)
		{
			if (!IsValid(image))
			{
				return image;
			}
			string[] parts = (split ?? string.Empty).Split(',');
			float[] caps = new float[4];
			for (int i = 0; i < 4 && i < parts.Length; i++)
			{
				float.TryParse(parts[i], out caps[i]);
			}
			nfloat width = frame.Width;
			nfloat height = frame.Height;
			nfloat imageWidth = image.Size.Width;
			nfloat imageHeight = image.Size.Height;
			nfloat[] destX = { 0, caps[0], width - caps[2], width };
			nfloat[] srcX = { 0, caps[0], imageWidth - caps[2], imageWidth };
			nfloat[] destY = { 0, caps[3], height - caps[1], height };
			nfloat[] srcY = { 0, caps[3], imageHeight - caps[1], imageHeight };
			var result = new NSImage(new CGSize(width, height));
			result.LockFocus();
			for (int x = 0; x < 3; x++)
			{
				for (int y = 0; y < 3; y++)
				{
					image.DrawInRect(new CGRect(destX[x], destY[y], destX[x + 1] - destX[x], destY[y + 1] - destY[y]), new CGRect(srcX[x], srcY[y], srcX[x + 1] - srcX[x], srcY[y + 1] - srcY[y]), NSCompositingOperation.SourceOver, 1);
				}
			}
			result.UnlockFocus();
			return result;
		}

		/// <summary>
		/// The image with a ring around it that is filled clockwise from the top by progressValue
		/// percent, in color (the default blue).
		/// </summary>
		public static NSImage ToDrawRoundProgress(this NSImage image, int progressValue, NSColor color = null)
		{
			if (!IsValid(image))
			{
				return image;
			}
			var size = image.Size;
			var result = new NSImage(size);
			result.LockFocus();
			image.DrawInRect(new CGRect(CGPoint.Empty, size), new CGRect(CGPoint.Empty, size), NSCompositingOperation.SourceOver, 1);
			nfloat lineWidth = 2;
			var path = new NSBezierPath();
			path.LineWidth = lineWidth;
			path.AppendPathWithArc(new CGPoint(size.Width / 2, size.Height / 2), (nfloat)Math.Min(size.Width, size.Height) / 2 - lineWidth, 90, 90 - 360 * Math.Min(Math.Max(progressValue, 0), 100) / 100f, true);
			(color ?? ImageHelper.NSColorFromRgb(36, 131, 226)).SetStroke();
			path.Stroke();
			result.UnlockFocus();
			return result;
		}
	}
}
