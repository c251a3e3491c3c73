namespace GarroVik
{
	/// <summary>
	/// One packet sent straight to a device: its id, command and content (bytes and the JSON text).
	/// </summary>
	public class JsonEnvelope
	{
		public uint PacketID { get; set; }

		public EnumCMD Cmd { get; set; }

		public bool IsRequest { get; set; }

		public int Version { get; set; }

		public byte[] Content { get; set; }

		public string JsonContent { get; set; }
	}
}
