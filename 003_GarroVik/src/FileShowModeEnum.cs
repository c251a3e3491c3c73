namespace GarroVik
{
	/// <summary>
	/// ListView is 0 and is the default mode.
	/// </summary>
	public enum FileShowModeEnum
	{
		/// <summary>
		/// 列表视图
		/// </summary>
		ListView,
		/// <summary>
		/// 目录视图
		/// </summary>
		ColumnView,
		/// <summary>
		/// icon 视图
		/// </summary>
		IconView,
		Gallery = ListView,
		OutLineView = ListView,
		TableView = ListView,
		FileList = ListView
	}
}
