/*
 * Carries a device screenshot update as event data: the device, VNC screenshots, rotation, lock
 * state, input-method show and hide flags with text, and a socket error flag. Both constructors
 * start Screenshots as an empty list and ShowText as an empty string, so readers get non-null
 * values unless a setter replaces them.
 */
namespace GarroVik
{
	using System;
	using System.Collections.Generic;

	public class AirScreenshotArgs : EventArgs
	{
		private AirDevice device;

		private bool lockScreen;

		private List<VncScreenshot> screenshots;

		private bool socketError;

		private ScreenRotationEnum rotation;

		private bool showIme;

		private string showText;

		private bool hideIme;

		public AirDevice Device
		{
			get
			{
				return this.device;
			}

			set
			{
				this.device = value;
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

		public List<VncScreenshot> Screenshots
		{
			get
			{
				return this.screenshots;
			}

			set
			{
				this.screenshots = value;
			}
		}

		public bool SocketError
		{
			get
			{
				return this.socketError;
			}
			set
			{
				this.socketError = value;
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

		public bool ShowIme
		{
			get
			{
				return this.showIme;
			}

			set
			{
				this.showIme = value;
			}
		}

		public string ShowText
		{
			get
			{
				return this.showText;
			}

			set
			{
				this.showText = value;
			}
		}

		public bool HideIme
		{
			get
			{
				return this.hideIme;
			}

			set
			{
				this.hideIme = value;
			}
		}

		public AirScreenshotArgs()
		{
			this.Screenshots = new List<VncScreenshot>();
			this.showText = string.Empty;
		}

		/// <summary>
		/// Used to report a socket error state; other fields keep their defaults.
		/// </summary>
		public AirScreenshotArgs(bool socketError)
		{
			this.Screenshots = new List<VncScreenshot>();
			this.showText = string.Empty;
			this.SocketError = socketError;
		}
	}
}
