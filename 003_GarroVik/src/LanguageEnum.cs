/*
 * Languages numbered 0 to 9, ordered by code, with DE first.
 */
namespace GarroVik
{
	public enum LanguageEnum
	{
		DE = 0,
		EN,
		ES,
		FR,
		IT,
		JP,
		PT_BR,
		RU,
		zh_CN,
		zh_TW
	}
}
