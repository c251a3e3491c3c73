/*
 * Kinds of drawn control; Progress is an alias of ProgressIndicator.
 */
namespace GarroVik
{
	public enum DrawControlTypeEnum
	{
		Image = 0,
		Text = 1,
		Button = 2,
		ProgressIndicator = 3,
		Gif = 4,
		Progress = ProgressIndicator
	}
}
