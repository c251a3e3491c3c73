namespace GarroVik
{
	/// <summary>
	/// 用于编辑缩略图鼠标经过或离开时的效果
	/// </summary>
	public enum TableRowMouseHoverEnum
	{
		/// <summary>
		/// Values are set explicitly, and Show (0) is the default, not Hide.
		/// </summary>
		Hide = 1,//如果处理隐藏，则可以显示出来
		Show = 0,
		MustShow = 2, //因为添加了FocusRing，所以鼠标离开时仍然需要显示出来
		MustHide = 3 //H5中，传图列表中，第一个元素需要隐藏 
	}
}
