/*
 * Binds the generic table data source to AirDeviceInfo rows and adds nothing.
 */
using AppKit;
using Foundation;
using Serilog;

namespace GarroVik
{
    public class TBTableViewDataSourceForDeviceInfo : TBTableViewDataSource<AirDeviceInfo>
    {

    }
}
