/*
 * Describes one link of the kind shown in the anchor templates below: a key, the shown value, a
 * location and an index. IndexKey joins key and index with a dash, so Key "UserID" with Index 0
 * gives "UserID-0". The single-argument constructor leaves Key empty and Index 0.
 */
using System;

namespace GarroVik
{
	//<a href="%@" style='color:%@' key='%@' index='%ld'>%@</a>
	//<a href="\(wifi)" style="color:#1ac4e9" key='UserID' index="0">\(email)</a>
	public class LinkNode
	{
		public string Key
		{
			get;
			set;
		}
		public string Value
		{
			get;
			set;
		}
		public int Location
		{
			get;
			set;
		}
		public int Index
		{
			get;
			set;
		}

		public LinkNode(string value)
		{
			this.Location = 0;
			Key = "";
			Value = value;
		}


		public LinkNode(string key,string value,int index)
		{
			this.Location = 0;
			Key = key;
			Value = value;
			this.Index = index;
		}

		public string IndexKey
		{
			get
			{
				return string.Format ("{0}-{1}", Key, Index);
			}
		}

	}
}
