namespace GarroVik
{
	/// <summary>
	/// A send straight to a device's IP and port; ECString is the public key the content is encrypted with
	/// when UseEncrypt is set.
	/// </summary>
	public class AirSendMsgModel
	{
		public uint PacketID { get; set; }

		public string Ip { get; set; }

		public int Port { get; set; }

		public string ECString { get; set; }

		public EnumTrigger Triger { get; set; }

		public bool UseEncrypt { get; set; }

		public JsonEnvelope Envelope { get; set; }
	}
}
