/*
 * Holds an expression entry's ID, value and description on an NSObject. Only Value is exported to
 * Objective-C, under the key "Value".
 */
using System;
using Foundation;
using CoreFoundation;

namespace quameVik.Android
{
	public class TBExpression : NSObject
	{
		public TBExpression(int id, String value, String description)
		{
			ID = id;
			Value = value;
			Description = description;
		}
		public int ID
		{
			get;
			set;
		}

		[Export("Value")]
		public String Value
		{
			get;
			set;
		}

		public String Description
		{
			get;
			set;
		}

	}
}
