namespace GarroVik
{
	/// <summary>
	/// Codes of ExecuteResult.Code.
	/// </summary>
	public static class ResultCode
	{
		public const int Success = 1;
	}
}
