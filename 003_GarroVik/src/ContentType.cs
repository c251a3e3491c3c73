/*
 * Lists media content types numbered 0 to 6; the values are ordinals, not MIME strings.
 */
namespace GarroVik
{
	public enum ContentType
	{
		ApplicationSmil,
		AudioAmr,
		ImageJpeg,
		ImagePng,
		TextPlain,
		TextHtml,
		Video3gpp
	}
	// refrence https://www.openmobilealliance.org/Technical/wapenrep.aspx?v=MMS_ENC-V1_3-20050715-A.htm
}
