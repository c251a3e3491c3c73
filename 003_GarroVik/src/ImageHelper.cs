using System;
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;

namespace GarroVik
{
	/// <summary>
	/// Colours and the drawn images of the UI: round avatars, rounded corners, rotated photos
	/// and the red count badge.
	/// </summary>
	public static class ImageHelper
	{
		/// <summary>
		/// A colour from 0-255 red, green and blue.
		/// </summary>
		public static NSColor NSColorFromRgb(int red, int green, int blue, float alpha = 1.0f)
		{
			return NSColor.FromDeviceRgba(red / 255f, green / 255f, blue / 255f, alpha);
		}

		/// <summary>
		/// The image cut to a circle of its own width, greyed out when disconnected.
		/// </summary>
		public static NSImage GetRoundImage(this NSImage image, bool disconnected = false)
		{
			if (!image.IsValid())
			{
				return image;
			}
			return GetRoundImage(image, (float)image.Size.Width, null, disconnected);
		}

		/// <summary>
		/// The image scaled into a circle of that diameter, with a one-point ring of borderColor
		/// when one is given, and drawn at 40% when disconnected.
		/// </summary>
		public static NSImage GetRoundImage(this NSImage image, float size, NSColor borderColor, bool disconnected = false)
		{
			if (!image.IsValid() || size <= 0)
			{
				return image;
			}
			NSImage result = null;
			try
			{
				nfloat diameter = size;
				var rect = new CGRect(CGPoint.Empty, new CGSize(diameter, diameter));
				result = new NSImage(rect.Size);
				result.LockFocus();
				NSBezierPath.FromRoundedRect(rect, diameter / 2, diameter / 2).AddClip();
				image.DrawInRect(rect, new CGRect(CGPoint.Empty, image.Size), NSCompositingOperation.SourceOver, disconnected ? 0.4f : 1f);
				if (borderColor != null)
				{
					nfloat inset = 0.5f;
					var ring = NSBezierPath.FromRoundedRect(new CGRect(new CGPoint(inset, inset), new CGSize(diameter - 2 * inset, diameter - 2 * inset)), diameter / 2 - inset, diameter / 2 - inset);
					ring.LineWidth = 1;
					borderColor.SetStroke();
					ring.Stroke();
				}
				result.UnlockFocus();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "GetRoundImage");
			}
			return result;
		}

		/// <summary>
		/// The image with its corners rounded by radius.
		/// </summary>
		public static NSImage GetCornerImage(NSImage image, float radius)
		{
			if (!image.IsValid())
			{
				return image;
			}
			NSImage result = null;
			try
			{
				var rect = new CGRect(CGPoint.Empty, image.Size);
				result = new NSImage(image.Size);
				result.LockFocus();
				NSBezierPath.FromRoundedRect(rect, radius, radius).AddClip();
				image.DrawInRect(rect, rect, NSCompositingOperation.SourceOver, 1f);
				result.UnlockFocus();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "GetCornerImage");
			}
			return result;
		}

		/// <summary>
		/// The image turned by degrees (counter-clockwise for positive values) about its centre,
		/// on a canvas the size of the turned image. 0 gives the image itself.
		/// </summary>
		public static NSImage GetRotateImage(NSImage image, int degrees)
		{
			if (!image.IsValid() || degrees % 360 == 0)
			{
				return image;
			}
			NSImage result = null;
			try
			{
				var rtDraw = new CGRect(CGPoint.Empty, image.Size);
				var path = NSBezierPath.FromRect(rtDraw);
				var measure = new NSAffineTransform();
				measure.RotateByDegrees(degrees);
				path.TransformUsingAffineTransform(measure);
				var rtBounds = new CGRect(CGPoint.Empty, path.Bounds.Size);

				result = new NSImage(rtBounds.Size);
				rtDraw.X = rtBounds.Width / 2 - rtDraw.Width / 2;
				rtDraw.Y = rtBounds.Height / 2 - rtDraw.Height / 2;
				var transform = new NSAffineTransform();
				transform.Translate(rtBounds.Width / 2, rtBounds.Height / 2);
				transform.RotateByDegrees(degrees);
				transform.Translate(-rtBounds.Width / 2, -rtBounds.Height / 2);
				result.LockFocus();
				transform.Concat();
				image.DrawInRect(rtDraw, CGRect.Empty, NSCompositingOperation.Copy, 1f);
				result.UnlockFocus();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "GetRotateImage");
			}
			return result;
		}

		/// <summary>
		/// The red badge with a count, 99+ above 99; a circle for one digit, wider for more.
		/// </summary>
		public static NSImage GetTipCountImage(int count)
		{
			NSImage result = null;
			try
			{
				var text = new NSString(count > 99 ? "99+" : count.ToString());
				var attributes = new NSMutableDictionary();
				attributes.SetValueForKey(NSColor.White, NSStringAttributeKey.ForegroundColor);
				attributes.SetValueForKey(NSFont.SystemFontOfSize(10), NSStringAttributeKey.Font);
				CGSize textSize = text.StringSize(attributes);
				nfloat height = 16;
				nfloat width = (nfloat)Math.Max(height, Math.Ceiling(textSize.Width) + 8);
				var rect = new CGRect(CGPoint.Empty, new CGSize(width, height));

				result = new NSImage(rect.Size);
				result.LockFocus();
				NSColorFromRgb(245, 108, 107).SetFill();
				NSBezierPath.FromRoundedRect(rect, height / 2, height / 2).Fill();
				text.DrawString(new CGPoint((width - textSize.Width) / 2, (height - textSize.Height) / 2), attributes);
				result.UnlockFocus();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "GetTipCountImage");
			}
			return result;
		}

		/// <summary>
		/// The count (99+ above 99) drawn in color in the middle of the background image.
		/// </summary>
		public static NSImage GetTipCountImage(NSImage background, int count, NSColor color)
		{
			NSImage result = null;
			try
			{
				var text = new NSString(count > 99 ? "99+" : count.ToString());
				var attributes = new NSMutableDictionary();
				attributes.SetValueForKey(color ?? NSColor.White, NSStringAttributeKey.ForegroundColor);
				attributes.SetValueForKey(NSFont.SystemFontOfSize(10), NSStringAttributeKey.Font);
				CGSize textSize = text.StringSize(attributes);
				CGSize size = background == null ? new CGSize(16, 16) : background.Size;
				result = new NSImage(size);
				result.LockFocus();
				if (background != null)
				{
					background.DrawInRect(new CGRect(CGPoint.Empty, size), new CGRect(CGPoint.Empty, background.Size), NSCompositingOperation.SourceOver, 1);
				}
				text.DrawString(new CGPoint((size.Width - textSize.Width) / 2, (size.Height - textSize.Height) / 2), attributes);
				result.UnlockFocus();
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "GetTipCountImage");
			}
			return result;
		}

		/// <summary>
		/// The image whose bytes are Base64 text (a contact's photo), or null.
		/// </summary>
		public static NSImage Base64ConvertToNSImage(string base64)
		{
			if (string.IsNullOrEmpty(base64))
			{
				return null;
			}
			try
			{
				return NSData.FromArray(Convert.FromBase64String(base64)).ToImage("Base64ConvertToNSImage");
			}
			catch (Exception ex)
			{
				Log.Warning(ex, "Base64ConvertToNSImage");
				return null;
			}
		}
	}
}
