namespace GarroVik
{
	/// <summary>
	/// The TLS version that a URL to the phone names, as its member's name.
	/// </summary>
	public enum SSLProtocol
	{
		Default,
		TLSv1_2
	}
}
