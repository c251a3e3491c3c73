/*
 * Names eight rotate-and-flip transforms, valued 0 to 7, each with two names. The paired names are
 * equal because a half turn combined with flipping both axes gives the identity.
 */
namespace GarroVik
{
	/*
	翻转类型
	*/
	public enum RotateFlipTypeEnum
	{

		RotateNoneFlipNone = 0,
		Rotate180FlipXY = RotateNoneFlipNone,

		Rotate90FlipNone = 1,
		Rotate270FlipXY = Rotate90FlipNone,

		Rotate180FlipNone = 2,
		RotateNoneFlipXY = Rotate180FlipNone,

		Rotate270FlipNone = 3,
		Rotate90FlipXY = Rotate270FlipNone,

		RotateNoneFlipX = 4,
		Rotate180FlipY = RotateNoneFlipX,

		Rotate90FlipX = 5,
		Rotate270FlipY = Rotate90FlipX,

		Rotate180FlipX = 6,
		/// <summary>
		/// For example, RotateNoneFlipY equals Rotate180FlipX: a horizontal flip followed by a half
		/// turn.
		/// </summary>
		RotateNoneFlipY = Rotate180FlipX,

		Rotate270FlipX = 7,
		Rotate90FlipY = Rotate270FlipX
	}
}
