namespace GarroVik
{
	/// <summary>
	/// Codes of the server's replies, as AirSignUp.Code holds them.
	/// </summary>
	public static class AirServerCode
	{
		public const string Success = "1";
		public const string Code3 = "3";
	}
}
