/*
 * Parameterless callback that returns a bool result.
 */
namespace GarroVik
{
	public delegate bool GetDataFromPhoneLinkDeviceDelegate();
}
