using Foundation;

namespace GarroVik
{
    public partial class AirSocket : NSObject
    {
    }
}
