/*
 * Web page load state, from None through Loading to a result.
 */
namespace GarroVik
{
	public enum WebKitLoadStateEnum
	{
		None,
		Loading,
		LoadFail,
		LoadSuccess
	}
}
