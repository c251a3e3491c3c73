/*
 * Serializable JSON token kinds, one for each of IJsonWriter's six write methods, plus None.
 */
using System;

namespace GarroVik
{
	[Serializable]
	public enum JsonTokenType
	{
		None,
		BeginArray,
		EndArray,
		BeginObject,
		EndObject,
		Name,
		Value
	}
}
