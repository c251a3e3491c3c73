namespace cIe2iEP5ZmycDvXr3LV
{
	/// <summary>
	/// The hidden strings of 003 are called by number. Their text is not decoded: each number
	/// gives the placeholder "STR_" + number, the form that AirSocket.RecvMsg.cs already holds.
	/// </summary>
	internal class GE3kaYPL4woEF5LBk8s
	{
		internal static string QGrWmOB6j1a(int n)
		{
			return "STR_" + n;
		}
	}
}
