/*
 * Audio play progress, from None through Opening to Opened.
 */
namespace GarroVik
{
	public enum OpenAudioPlayStatusEnum
	{
		None,
		Opening,
		Opened
	}
}
