namespace GarroVik
{
	/// <summary>
	/// Keys of the server's JSON replies.
	/// </summary>
	public static class JSONKeys
	{
		// The text of a failed reply, as WebHelper reads it.
		public const string Message = "msg";
	}
}
