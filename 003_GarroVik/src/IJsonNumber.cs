/*
 * A JSON number held as a double, which is comparable, equatable and formattable.
 */
using System;

namespace GarroVik
{
	public interface IJsonNumber :
		IJsonType,
		IComparable<IJsonNumber>,
		IEquatable<IJsonNumber>,
		IComparable<double>,
		IEquatable<double>,
		IFormattable
	{
		double Value { get; }
	}
}
