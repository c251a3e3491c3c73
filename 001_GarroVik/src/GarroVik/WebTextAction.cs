
namespace GarroVik
{
	public enum WebTextAction
	{
		/// <summary>
		/// Zero means no action.
		/// </summary>
		unknown = 0,
		/// <summary>
		///打开链接
		/// </summary>
		openLink =1,

		/// <summary>
		///复制文字
		/// </summary>
		copyText = 2,
		/// <summary>
		/// 用google 搜索
		/// </summary>
		searchGoogle =3,
		/// <summary>
		/// 删除
		/// </summary>
		deleteText = 4
		
	}
}
