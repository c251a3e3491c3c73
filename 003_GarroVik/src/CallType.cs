namespace GarroVik
{
	public enum CallType
	{
		/// <summary>
		/// 全部通话
		/// </summary>
		AllCall = 0,
		/// <summary>
		/// 呼入
		/// </summary>
		EnterCall,
		/// <summary>
		/// 呼出
		/// </summary>
		OutCall,
		/// <summary>
		/// 未接
		/// </summary>
		MissCall,
		/// <summary>
		/// Value 4 is skipped, so OutCall2 is 5 and any value stored as a number must keep it.
		/// </summary>
		OutCall2 = 5,
	}
}
