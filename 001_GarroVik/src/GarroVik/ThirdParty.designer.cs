using Foundation;

namespace GarroVik
{
	[Register("ThirdParty")]
	partial class ThirdParty
	{
		void ReleaseDesignerOutlets()
		{
		}
	}
}
