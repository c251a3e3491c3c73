/*
 * An NSObject subclass whose Value and Path are exported to Objective-C. One constructor sets
 * Value, and the other sets Path and Description.
 */
namespace GarroVik
{
	using Foundation;

	public class TBExpression : NSObject
	{
		public int ID
		{ get; set; }

		[Export("Value")]
		public string Value
		{ get; set; }

		[Export("Path")]
		public string Path
		{ get; set; }

		public string Description
		{ get; set; }

		public TBExpression(int id, string value)
		{
			ID = id;
			Value = value;
		}

		public TBExpression(int id, string path, string description)
		{
			ID = id;
			Path = path;
			Description = description;
		}
	}
}
