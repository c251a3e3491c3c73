/*
 * Codes payment entry points with explicit values 501 to 514; RemoteControl and RemoteFlow
 * continue implicitly as 515 and 516. No member is 0, so the default value has no name.
 */
namespace GarroVik
{
	public enum AirPayFromType
	{
		// Upgrade
		SingleFileOverSize = 501,
		DataFlowNotEnough = 502,
		UpgradeInUserCenter = 503,
		RenewInUserCenter = 504,
		TransferFolder = 505,

		// Free Upgrade
		SNSPage = 506,
		VideoBackup = 507,
		RemoteCamera = 508,
		AdvancedAccountExpiration = 509,
		UpdateUseDeviceCount = 510,
		RemoteVoice = 511,
		AirMirrorUpgrade = 512,
		DialCallUpgrade = 513,
		DialInputUpgrade = 514,
		RemoteControl,
		RemoteFlow
	}
}
