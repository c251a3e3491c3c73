
/*
 * Status codes for the software update flow, all negative and running in one block from -1020004
 * to -1020011.
 */
namespace GarroVik
{
	public enum UpdateSoftStatEnum
	{
		ShowWin = -1020004,
		UpdateNow = -1020005,
		UpdateIgnore = -1020006,
		UpdateRemindMeLater = -1020007,
		/// <summary>
		/// 配置文件窗口被关闭
		/// </summary>
		UpdateWinClose = -1020008,

		/// <summary>
		/// 更新完成
		/// </summary>
		UpdateSuccess = -1020009,

		/// <summary>
		/// The last two codes report a failed package download and an MD5 mismatch.
		/// </summary>
		DownloadUploadPkgFailed = -1020010,
		MD5NoMatch = -1020011,
	}
}
