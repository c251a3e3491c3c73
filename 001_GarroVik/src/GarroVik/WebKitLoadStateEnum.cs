
namespace GarroVik
{
	public enum WebKitLoadStateEnum
	{
		/// <summary>
		/// None is 0, meaning no load has started yet.
		/// </summary>
		None = 0,
		/// <summary>
		/// 加载中
		/// </summary>
		Loading =1,
		/// <summary>
		/// 加载失败
		/// </summary>
		LoadFail = 2,

		/// <summary>
		/// 加载成功
		/// </summary>
		LoadSuccess=3
	}
}
