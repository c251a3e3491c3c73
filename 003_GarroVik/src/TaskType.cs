namespace GarroVik
{
	public enum TaskType
	{
		/// <summary>
		/// FolderStart and FolderEnd mark the edges of a folder and are not files, so they must be
		/// skipped when sending.
		/// </summary>
		Unknow = -1,//未知类型
		File,//file类型的文件传输
		FolderStart,//文件夹发送开始表示（不是实际上要发送的文件，需要过滤在bak中)
		FolderTransfer,//文件夹的具体条目，实际上要发送的文件
		FolderEnd,//文件夹发送结束表示(不是实际上要发送的文件，需要过滤在bak中)
		Text,//文字传输
		Verify,//验证任务
		Batch,//批量任务
		Event//事件
	}
}
