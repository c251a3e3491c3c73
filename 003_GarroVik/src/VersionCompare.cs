/*
 * An empty class that only has a parameterless constructor.
 */
using Mono.Data.Sqlite;
using System.Security.Cryptography.X509Certificates;

namespace GarroVik
{
	public class VersionCompare
	{
		public VersionCompare()
		{
		}
	}
}
