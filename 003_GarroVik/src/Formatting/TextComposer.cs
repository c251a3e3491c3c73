/*
 * Joins four strings through one of two stored format templates, chosen by alternate.
 */
namespace Formatting
{
	internal class TextComposer
	{
		public static string Compose(string first, string second, string third, string fourth, bool alternate)
		{
			if (alternate)
			{
				// Arguments fill indexes 0 to 4 as first, second, a stored string, third and
				// fourth.
				return string.Format(GarroVik.HiddenStrings.Get(502834), new object[]
				{
					first,
					second,
					GarroVik.HiddenStrings.Get(502896),
					third,
					fourth
				});
			}
			return string.Format(GarroVik.HiddenStrings.Get(502956), new object[]
			{
				first,
				second,
				GarroVik.HiddenStrings.Get(502896),
				third,
				fourth
			});
		}
	}
}
