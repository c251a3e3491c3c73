namespace GarroVik
{
	/// <summary>
	/// The keys of the data-flow query and of its reply.
	/// </summary>
	public static class AirQueryKey
	{
		public const string UID = "uid";
		public const string RESULT = "result";
	}
}
