/*
 * Text field that draws DisplayText itself, replacing {0}, {1}, … with entries of Values in their
 * own color and font. Callers set text and values through SetDisplayText, which drops Values when
 * any index has no placeholder. DrawRect first measures the fully substituted string to find the
 * start x for the alignment, then draws plain runs and value runs in turn from left to right.
 * Attribute dictionaries are cached in fields; the value one is rebuilt after a ValueColor change,
 * while the plain one is built once.
 */
using AppKit;
using CoreGraphics;
using Foundation;
using Serilog;
using System;
using System.Text.RegularExpressions;

namespace GarroVik
{
	[Register("tbColorfulLabel")]
	public class tbColorfulLabel : NSTextField
	{
		#region Fields
		NSColor _color;
		string _displayText;
		NSMutableDictionary _dictText;
		NSMutableDictionary _dictValue;
		Regex _regex;
		string[] _values;
		NSFont _valueFont;
		#endregion

		/// <summary>
		/// Defaults to the field's Font on the first read and keeps that font afterward.
		/// </summary>
		public NSFont ValueFont
		{
			get 
			{
				if (_valueFont == null)
				{
					_valueFont = Font;
				}
				return _valueFont;
			}
			set
			{
				_valueFont = value;
			}
		}

		public bool IsBoldValue { get; set; }

		public string DisplayText
		{
			get
			{
				if (_displayText == null)
				{
					_displayText = "";
				}
				return _displayText;
			}
			set { _displayText = value; }
		}

		/// <summary>
		/// An empty array reads back as null, so DrawRect treats it as having no values.
		/// </summary>
		public string[] Values
		{
			get
			{
				if (_values != null && _values.Length == 0)
				{
					_values = null;
				}
				return _values;
			}
			set { _values = value; }
		}

		/// <summary>
		/// The getter falls back to a fixed default color. The setter drops the cached value
		/// attributes so the next draw rebuilds them, and asks for a redraw.
		/// </summary>
		public NSColor ValueColor
		{
			get
			{
				if (_color == null)
				{
					ValueColor = NSColor.FromDeviceRgba(0.937f, 0.427f, 0.098f, 1f);
				}
				return _color;
			}
            set
			{
				_color = value;
				_dictValue = null;
				NeedsDisplay = true;
			}
		}

		/// <summary>
		/// Added on both sides of each value, both when measuring (2 × padding × count) and when
		/// advancing x during drawing.
		/// </summary>
		public float ValuePadding { get; set; }

		#region Constructors
		public tbColorfulLabel()
		{
			Initialize();
		}

		public tbColorfulLabel(IntPtr handle) : base(handle)
		{
			Initialize();
		}

		void Initialize()
		{
			Values = new string[] { "" };
		}
		#endregion

		Regex AnalysisRegex
		{
			get
			{
				if (_regex == null)
				{
					_regex = new Regex("\\{\\d+\\}");
				}
				return _regex;
			}
		}

		/// <summary>
		/// Every index needs a matching placeholder. "Send {0} to {1}" with values "3" and "phone"
		/// keeps both; "Send {0}" with two values has no {1}, so Values becomes null and the raw
		/// text, braces included, is drawn in plain style.
		/// </summary>
		public void SetDisplayText(string displayText, params string[] values)
		{
			DisplayText = displayText;
			Values = values;
			if (values != null)
			{
				for (var i = 0; i < values.Length; i++)
				{
					if (!DisplayText.Contains("{" + i + "}"))
					{
						Values = null;
						break;
					}
				}
			}
			NeedsDisplay = true;
		}

		/// <summary>
		/// ValueColor's setter clears the cached value attributes, so the new font and color both
		/// take effect at the next draw.
		/// </summary>
		public void SetDisplayText(string displayText, string[] values, NSColor valueColor, NSFont valueFont, bool boldFont)
		{
			DisplayText = displayText;
			Values = values;
			ValueColor = valueColor;
			IsBoldValue = boldFont;
			ValueFont = valueFont;
			if (values != null)
			{
				for (var i = 0; i < values.Length; i++)
				{
					if (!DisplayText.Contains("{" + i + "}"))
					{
						Values = null;
						break;
					}
				}
			}
			NeedsDisplay = true;
		}

		public override void DrawRect(CGRect dirtyRect)
		{
			using (new NSAutoreleasePool())
			{
				try
				{
					// The passed rectangle is ignored; layout always covers the full bounds.
					dirtyRect = new CGRect(0, 0, Bounds.Width, Bounds.Height);

					// Built once and kept; later changes to TextColor or Font do not rebuild it.
					if (_dictText == null)
					{
						_dictText = getStringDictionary(TextColor, Font);
					}

					if (_dictValue == null)
					{
						_dictValue = getStringDictionary(ValueColor, ValueFont, IsBoldValue);
					}

					string text = null;
					nfloat startX = 0;
					nfloat x = 0;
					var i = 0;

					startX = 0;
					// First pass: the fully substituted string is measured with the plain
					// attributes, and the padding is added. Example: width 120, padding 4 and two
					// values give 136; in a 200-wide frame, Right starts at 64 and Center at 32.
					text = DisplayText;
					if (Values != null)
					{
						i = 0;
						for (; i < Values.Length; i++)
						{
							text = text.Replace("{" + i + "}", Values[i]);
						}
						using (var nsstring = new NSString(text))
						{
							startX += nsstring.StringSize(_dictText).Width;
							startX += 2 * ValuePadding * Values.Length;
						}
					}
					// Alignments other than Right, Center and Left keep x at 0.
					if (Alignment == NSTextAlignment.Right)
					{
						x = Frame.Width - startX;
					}
					else if (Alignment == NSTextAlignment.Center)
					{
						x = (Frame.Width - startX) / 2;
					}
					else if (Alignment == NSTextAlignment.Left)
					{
						x = 0;
					}

					// Second pass draws the plain text before {i}, then Values[i], then cuts the
					// text past the placeholder. For "A {0} B {1}" this draws "A ", value 0, " B
					// ", value 1.
					text = DisplayText;
					if (Values != null)
					{
						try
						{
							i = 0;
							for (; i < Values.Length; i++)
							{
								string str = "{" + i + "}";
								int start = 0;
								int end = text.IndexOf(str);
								using (var nsstring = new NSString(text.Substring(start, end)))
								{
									var width = nsstring.StringSize(_dictText).Width;
									nsstring.DrawString(new CGPoint(x, 0), _dictText);
									x += width + ValuePadding;
								}

								using (var nsstring = new NSString(Values[i]))
								{
									var width = nsstring.StringSize(_dictValue).Width;
									nsstring.DrawString(new CGPoint(x, 0), _dictValue);
									x += width + ValuePadding;
								}

								// The remainder still holds the later placeholders, so the next
								// IndexOf searches relative to it.
								text = text.Substring(end + str.Length);
							}
						}
						catch
						{
						}
					}
					// Whatever follows the last placeholder is drawn in plain style; with no
					// Values this is the whole DisplayText.
					if (text.Length > 0)
					{
						using (var nsstring = new NSString(text))
						{
							nsstring.DrawString(new CGPoint(x, 0), _dictText);
						}
					}
				}
				catch (Exception ex)
				{
					Log.Warning(ex, "tbColorfulLabel.DrawRect");
				}

			}
		}

		/// <summary>
		/// Combines color, font, and a paragraph style that uses the field's Alignment with middle
		/// truncation.
		/// </summary>
		NSMutableDictionary getStringDictionary(NSObject color, NSObject font)
		{
			NSMutableDictionary dict = new NSMutableDictionary();
			//创建 paragraphStyle
			NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle();
			paragraphStyle.Alignment = Alignment;
			paragraphStyle.LineBreakMode = NSLineBreakMode.TruncatingMiddle;

			dict.SetValueForKey(color, NSStringAttributeKey.ForegroundColor);
			dict.SetValueForKey(paragraphStyle, NSStringAttributeKey.ParagraphStyle);
			dict.SetValueForKey(font, NSStringAttributeKey.Font);
			return dict;
		}

		NSMutableDictionary getStringDictionary(NSObject color, NSObject font, bool bold)
		{
			NSMutableDictionary dict = new NSMutableDictionary();
			//创建 paragraphStyle
			NSMutableParagraphStyle paragraphStyle = new NSMutableParagraphStyle();
			paragraphStyle.Alignment = Alignment;
			paragraphStyle.LineBreakMode = NSLineBreakMode.TruncatingMiddle;

			dict.SetValueForKey(color, NSStringAttributeKey.ForegroundColor);
			dict.SetValueForKey(paragraphStyle, NSStringAttributeKey.ParagraphStyle);
			dict.SetValueForKey(font, NSStringAttributeKey.Font);
			return dict;
		}

	}
}
