using System;

namespace GarroVik
{
	// Interface for strings that fit the JSON RFC 4627 definition.
	public interface IJsonString :
		IJsonType,
		IEquatable<IJsonString>,
		IEquatable<string>,
		IComparable<IJsonString>,
		IComparable<string>
	{
		/// <summary>
		/// The raw string value, compared both as JSON strings and plain strings.
		/// </summary>
		string Value { get; }
	}
}
