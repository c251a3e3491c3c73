/*
 * Serializable JSON value kinds; String is zero, the default value.
 */
using System;

namespace GarroVik
{
	[Serializable]
	public enum JsonTypeCode
	{
		String,
		Number,
		Boolean,
		Null,
		Object,
		Array
	}
}
