// Replacement for the Mono.Zeroconf library: the arguments and handlers of its browse and resolve events.
using System;

namespace Mono.Zeroconf
{
	public delegate void ServiceBrowseEventHandler (object o, ServiceBrowseEventArgs args);

	public delegate void ServiceResolvedEventHandler (object o, ServiceResolvedEventArgs args);

	public class ServiceBrowseEventArgs : EventArgs
	{
		public ServiceBrowseEventArgs (IResolvableService service)
		{
			Service = service;
		}

		public IResolvableService Service { get; private set; }
	}

	public class ServiceResolvedEventArgs : EventArgs
	{
	}
}
