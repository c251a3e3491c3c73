namespace GarroVik
{
	/// <summary>
	/// ExecuteResult.Code of a reply that succeeded.
	/// </summary>
	public static class ResultCode
	{
		public const int Success = 1;
	}
}
