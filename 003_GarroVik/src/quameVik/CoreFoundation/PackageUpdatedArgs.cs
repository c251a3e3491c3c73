/*
 * Wraps one PackageInfo in an EventArgs so event handlers can read or replace it.
 */
using System;
namespace quameVik.CoreFoundation
{
	
	public class PackageUpdatedArgs : EventArgs 
	{
		PackageInfo info;
		public PackageUpdatedArgs (PackageInfo info)
		{
			this.info = info;
		}

		public PackageInfo Package {
			get { return info; }
			set { info = value; }
		}
	}


}
