namespace GarroVik
{
	/// <summary>
	/// The hidden strings of 003 are called by number. Their text is not decoded: each number
	/// gives the placeholder "STR_" + number, the form that AirSocket.RecvMsg.cs already holds.
	/// </summary>
	internal class HiddenStrings
	{
		internal static string Get(int n)
		{
			return "STR_" + n;
		}
	}
}
