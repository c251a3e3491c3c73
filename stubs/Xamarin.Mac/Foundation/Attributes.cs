// Stand-in for Apple's frameworks (Xamarin.Mac): the attributes that bind C# to Objective-C names.
using System;

namespace Foundation
{
	[AttributeUsage (AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Struct)]
	public sealed class RegisterAttribute : Attribute
	{
		public RegisterAttribute () { }
		public RegisterAttribute (string name) { Name = name; }
		public RegisterAttribute (string name, bool isWrapper) { Name = name; IsWrapper = isWrapper; }
		public string Name { get; set; }
		public bool IsWrapper { get; set; }
	}

	[AttributeUsage (AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property | AttributeTargets.Interface)]
	public class ExportAttribute : Attribute
	{
		public ExportAttribute () { }
		public ExportAttribute (string selector) { Selector = selector; }
		public string Selector { get; set; }
	}

	[AttributeUsage (AttributeTargets.Property)]
	public sealed class OutletAttribute : ExportAttribute
	{
		public OutletAttribute () { }
		public OutletAttribute (string name) : base (name) { }
	}

	[AttributeUsage (AttributeTargets.Method)]
	public sealed class ActionAttribute : ExportAttribute
	{
		public ActionAttribute () { }
		public ActionAttribute (string selector) : base (selector) { }
	}

	[AttributeUsage (AttributeTargets.Property)]
	public sealed class ConnectAttribute : Attribute
	{
		public ConnectAttribute () { }
		public ConnectAttribute (string name) { Name = name; }
		public string Name { get; set; }
	}
}
