namespace GarroVik
{
	public enum TouchEventType
	{
		/// <summary>
		/// One touch runs Press, then any number of Updates, then Release.
		/// </summary>
		Press = 1,//按住
		Update = 2,//拖动
		Release = 3//释放
	}
}
