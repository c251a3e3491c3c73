/*
 * A JSON boolean value that compares for equality with bools and with other instances.
 */
using System;

namespace GarroVik
{
	public interface IJsonBoolean :
		IJsonType,
		IEquatable<IJsonBoolean>,
		IEquatable<bool>
	{
		bool Value { get; }
	}
}
