/*
 * Serializable JSON structure kind: none, array or object.
 */
using System;

namespace GarroVik
{
	[Serializable]
	public enum JsonStructType
	{
		None,
		Array,
		Object
	}
}
