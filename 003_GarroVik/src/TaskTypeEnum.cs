namespace GarroVik
{
	public enum TaskTypeEnum
	{
		/// <summary>
		/// None is 0 and means no task type has been set.
		/// </summary>
		None,
		File, //单文件
		Text,//文字传输
		Directory,//文件夹
		Audio, // 声音
		Tip//提示 文案，用于显示特定提示
	}
}
