/*
 * Task file kinds; None is -1, so File is 0.
 */
namespace GarroVik
{
	public enum TaskFileTypeEnum
	{
		None = -1,
		File,
		Picture,
		Audio
	}
}
