/*
 * Sort keys first name, last name or identifier, numbered 0 to 2.
 */
namespace GarroVik
{
	public enum SortMode
	{
		FirstName,
		LastName,
		Identifier,
	}
}
