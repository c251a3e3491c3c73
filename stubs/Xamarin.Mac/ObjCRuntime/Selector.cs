// Stand-in for Apple's frameworks (Xamarin.Mac): ObjCRuntime. A selector is the name of an
// [Export]ed method; PerformSelector finds the method by that name.
using System;

namespace ObjCRuntime
{
	public partial class Selector
	{
		public Selector (string name) { Name = name; }

		public string Name { get; private set; }

		public IntPtr Handle { get { return IntPtr.Zero; } }

		public static Selector FromHandle (IntPtr handle) { return null; }

		public override string ToString () { return Name; }
	}
}
