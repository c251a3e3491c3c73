namespace GarroVik
{
	public enum InstallPluginType
	{
		/// <summary>
		/// NeedUpgrade is -1, so a check of value &gt; 0 is true only for Normal.
		/// </summary>
		NotInstall = 0,//需要安装
		NeedUpgrade = -1,//需要升级
		Normal = 1, //正常
		NotInstalled = NotInstall
	}
}
