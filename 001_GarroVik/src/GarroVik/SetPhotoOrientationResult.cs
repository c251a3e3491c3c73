/*
 * Result holder whose Code starts at -1 and whose sizes start at zero until a caller sets them.
 */
namespace GarroVik
{
	public class SetPhotoOrientationResult
	{
		public int Code
		{ get; set; }

		public long LastModified
		{ get; set; }

		public long Size
		{ get; set; }

		public SetPhotoOrientationResult()
		{
			Code = -1;
			LastModified = 0L;
			Size = 0L;
		}
	}
}
