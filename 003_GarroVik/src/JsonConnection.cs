namespace GarroVik
{
	/// <summary>
	/// Builds the envelopes that AirSocket.Send sends straight to a device.
	/// </summary>
	public static class JsonConnection
	{
		public static JsonEnvelope CreateEnvelope(uint packetID, EnumCMD cmd, bool isRequest, int version)
		{
			return new JsonEnvelope { PacketID = packetID, Cmd = cmd, IsRequest = isRequest, Version = version };
		}
	}
}
