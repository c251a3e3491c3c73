using System;
using ObjCRuntime;
using Serilog;

namespace GarroVik
{
	/// <summary>
	/// Reports the managed exceptions that reach the native boundary, where they would end the
	/// app without a trace.
	/// </summary>
	public static class IosPostCrash
	{
		public static void Runtime_MarshalManagedException(object sender, MarshalManagedExceptionEventArgs args)
		{
			Log.Error(args.Exception, "Managed exception at the native boundary, mode: {0}", args.ExceptionMode);
		}
	}
}
