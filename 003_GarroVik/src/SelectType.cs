/*
 * Choices numbered 0 to 5; the default value is Skip, not None.
 */
namespace GarroVik
{
	public enum SelectType
	{
		Skip,
		CreateNew,
		Cover,
		Merge,
		Cancel,
		None,
	}
}
