namespace GarroVik
{
	// Interface defining common behaviors of JSON primitive types.
	public interface IJsonType
	{
		/// <summary>
		/// Writes this value through the given writer; JsonTypeCode tells which primitive it is.
		/// </summary>
		void Write(IJsonWriter writer);
		JsonTypeCode JsonTypeCode { get; }
	}
}
