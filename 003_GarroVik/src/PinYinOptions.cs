/*
 * Pinyin options with the values 0, 1, 2 and 4; only KeepExceptAsciiChar is set explicitly.
 */
namespace GarroVik
{
	public enum PinYinOptions
	{
		Default,
		FirstCharacterOnly,
		UnknowChineseToQuestion,
		KeepExceptAsciiChar = 4,
	}
}
