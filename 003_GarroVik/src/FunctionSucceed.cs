/*
 * Call outcome, with None as the zero default.
 */
namespace GarroVik
{
	public enum FunctionSucceed
	{
		None,
		Succeed,
		Failure
	}
}
