namespace GarroVik
{
	/// <summary>
	/// Names with which AirConfig tells its listeners what changed.
	/// </summary>
	public static class SectionKeyConstant
	{
		// The nearby area's state; the menu bar panel listens for it.
		public const string Nearby = AirConfigKey.NearbyShowStateKey;
	}
}
