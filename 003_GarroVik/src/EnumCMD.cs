namespace GarroVik
{
	/// <summary>
	/// The command of a JSON envelope sent straight to a device; CMD_NA: no command, the content says it.
	/// </summary>
	public enum EnumCMD
	{
		CMD_NA
	}
}
