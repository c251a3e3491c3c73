namespace GarroVik
{
	/// <summary>
	/// Default is 0 and leaves the app to pick the format automatically.
	/// </summary>
	public enum StreamQualityEnum
	{
		/// <summary>
		/// Default - If the APP is the first time to use, It's automatically format.
		/// </summary>
		Default, // automatically format
		BestQuality,//picture first
		AutoSelect,//speed first
		BestSpeed
	}
}
