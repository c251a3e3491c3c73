/*
 * Orders photo library nodes by title and always puts a "Camera" node first.
 */
using System;
using System.Collections.Generic;
using Foundation;

namespace GarroVik
{
		public class PhotoLibNameComparer : IComparer<AirFileNode>
		{
				public int Compare(AirFileNode x, AirFileNode y)
				{
						// A null on either side returns -1 whatever the argument order, which the
						// sort treats as "less than".
						if (x == null || y == null)
						{
								return -1;
						}
						try
						{
								if (x.Equals(y)) return 0;
								// The match is case-insensitive, so "camera" and "Camera" both
								// come first. For example, comparing Camera with Album returns -1.
								if (x.Title.Equals("Camera", StringComparison.InvariantCultureIgnoreCase)) return -1;
								if (y.Title.Equals("Camera", StringComparison.InvariantCultureIgnoreCase)) return 1;
								return string.Compare(x.Title, y.Title);
						}
						catch (Exception ex)
						{
								Log.Warning(ex, "PhotoLibNameComparer.Compare");
						}
						return -1;
				}
		}
}
