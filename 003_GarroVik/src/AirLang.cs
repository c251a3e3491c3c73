namespace GarroVik
{
	/// <summary>
	/// 语言名称
	/// </summary>
	public static class AirLang
	{
		public const string LangZhCN = "zh_cn";
		public const string LangZhTW = "zh_tw";
		public const string LangEs = "es";
	}
}
