namespace GarroVik
{
	/// <summary>
	/// Keys of the server's JSON replies.
	/// </summary>
	public static class JSONKeys
	{
		/// <summary>
		/// The reply's message text.
		/// </summary>
		public const string Message = "msg";
	}
}
