// Replacement for the Mono.Zeroconf library: what a found service tells, once resolved.
using System.Net;

namespace Mono.Zeroconf
{
	public interface IResolvableService
	{
		string Name { get; }

		ITxtRecord TxtRecord { get; }

		IPHostEntry HostEntry { get; }

		event ServiceResolvedEventHandler Resolved;

		void Resolve ();
	}
}
