
namespace GarroVik
{
	/// <summary>
	/// 用了identify 来进行 menuItem的区分，这个作废
	/// </summary>
	public enum WebMenuItemTag
	{
		/// <summary>
		/// Values start at 0, so an unset tag equals Copy.
		/// </summary>
		Copy =0,
		SearchInSpotlight =1,
		SearchWeb =2,
		LookUpInDictionary =3,
		CopyImageToClipboard =4,
		CopyLinkToClipboard = 5

	}
}
