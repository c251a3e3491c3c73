/*
 * Media kind: Image is 0, the default, and Video is 1.
 */
namespace GarroVik
{
	public enum MediaTypeEnum
	{
		Image,
		Video
	}
}
