/*
 * Reports device link results. Success is 1 and every other member is negative, so a sign check
 * separates success from all the failures.
 */
using System;

namespace GarroVik
{
	public enum LinkDeviceStateEnum
	{
		Success = 1,
		Unknow = -1340000,
		ConnectToDataAddressFailed = -1340001,
		NoMatch = -1340002,
		NoCheckLogin = -1340003,
		UseByOther = -1340004,
		NoDataAddress = -1341000,
		ParseDataAddressFailed = -1340006,
		BitDataAddressFail = -1342000,
		UseRejectAuth = -1340008,
		PingLanOk = -1340009,
		Exception = -1340010,
		ConnectTakeup = -1340011,
		ConnectTimeout = -1340012,
	}
}
