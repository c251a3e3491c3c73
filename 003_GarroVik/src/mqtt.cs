namespace Com.NorveVik.Garrovik.Sdk.Builder.Protocol.Mqtt
{
	/// <summary>
	/// The field names of the MQTT message body that AirActionCollectProtobuf fills; each key is the field's name.
	/// </summary>
	public static class mqtt
	{
		public static class msg_body
		{
			public const string t = "t";
			public const string ip = "ip";
			public const string acts = "acts";
		}
	}
}
