namespace GarroVik
{
	public enum UpdateSoftStatEnum
	{
		/// <summary>
		/// All are negative codes in the -10200xx range.
		/// </summary>
		ShowWin = -1020004, //有更新
		UpdateNow = -1020005,//立即更新
		UpdateIgnore = -1020006,//跳过此版本
		UpdateRemindMeLater= -1020007,//稍后提醒
		UpdateWinClose = -1020008,//窗口关闭
		UpdateSuccess = -1020009,//更新成功
		DownloadUploadPkgFailed = -1020010, //下载升级包失败
		MD5NoMatch = -1020011,//md5不匹配
	}
}
