/*
 * Keys for info entries, implicitly numbered 0 to 4 in declaration order.
 */
namespace GarroVik
{
	public enum DBInfoKey
	{
		key_Version,
		key_isShowGuidForm,
		key_WeatherCityName,
		key_iTunesDllOffset,
		key_iTunesGuidOffset
	}
}
