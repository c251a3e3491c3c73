using System.CodeDom.Compiler;
using AppKit;
using CoreGraphics;
using Foundation;
using ObjCRuntime;

namespace GarroVik
{
	[Register ("FileTrans")]
	partial class FileTrans
	{
		void ReleaseDesignerOutlets ()
		{
		}
	}
}
