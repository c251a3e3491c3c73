namespace quameVik.CoreFoundation
{
	/// <summary>
	/// The same helpers as SeldeVia.Common, under the name this library's callers use.
	/// </summary>
	public class Common : SeldeVia.Common
	{
	}
}
