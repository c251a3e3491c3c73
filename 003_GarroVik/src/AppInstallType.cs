/// <summary>
/// Enumerates install outcomes: Succeed, the default zero value, then four error kinds.
/// </summary>
public enum AppInstallType
{
	Succeed,
	LinkError,
	DownloadError,
	AppleAnalyseError,
	InstallError
}
