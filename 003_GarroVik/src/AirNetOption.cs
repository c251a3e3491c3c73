/*
 * Holds a server address and its ports, parsed from a JSON object by Convert, which overrides
 * constructor defaults only for keys that are present.
 */
using System;
using System.Text;

namespace GarroVik
{
	public class AirNetOption
	{
		public string 	IPAddress;

		public int		Port;

		public int		SocketPort;

		public int		SSLPort;

		public int		WSSPort;

		public int		FilePort;

		public bool		UseWiFi;

		/// <summary>
		/// True when "10.8.0." appears anywhere in the address, not only as its prefix.
		/// </summary>
		public bool		IsLocal		{ get { return !IPAddress.IsEmpty() && IPAddress.IndexOf("10.8.0.") >= 0;} }

		public bool		IsEmpty		{ get { return IPAddress.IsEmpty(); } }

		public override string ToString ()
		{
			return string.Format("Ip = {0}, Port = {1}", IPAddress, Port);
		}

		public static AirNetOption Convert(JsonObject dict)
		{
			// Returns null for null input; if parsing throws, the warning is logged and the partly
			// filled object is still returned.
			AirNetOption a = null;

			try
			{
				if (dict != null)
				{
					a				= new AirNetOption();

					if (dict.ContainsKey("ip"))
					{
						a.IPAddress		= dict.GetString("ip", false);
					}
					if (dict.ContainsKey("file_port"))
					{
						a.FilePort		= dict.GetInt("file_port");
					}
					if (dict.ContainsKey("port"))
					{
						a.Port			= dict.GetInt("port");
					}
					if (dict.ContainsKey("wss_port"))
					{
						a.WSSPort			= dict.GetInt("wss_port");
					}
					if (dict.ContainsKey("socket_port"))
					{
						a.SocketPort	= dict.GetInt("socket_port");
					}
					if (dict.ContainsKey("ssl_port"))
					{
						a.SSLPort		= dict.GetInt("ssl_port");
					}
					if (dict.ContainsKey("use_wifi"))
					{
						a.UseWiFi		= dict.GetBool("use_wifi");
					}
				}
			}
			catch (Exception e)
			{
				Log.Warning(e, "AirNetOption.Convert escaped: ");
			}

			return a;
		}

		public AirNetOption ()
		{
			IPAddress 	= string.Empty;
			// FilePort is the only port with a default; the others start at 0 until Convert finds
			// their keys.
			FilePort	= 8765;
		}
	}
}
