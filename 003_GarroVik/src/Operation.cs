/*
 * Edit operations delete, insert and equal, numbered 0 to 2.
 */
namespace GarroVik
{
	public enum Operation
	{
		DELETE, INSERT, EQUAL
	}
}
