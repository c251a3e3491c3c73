/*
 * Int tags for web menu items, numbered 0 to 5.
 */
namespace GarroVik
{
	public enum WebMenuItemTag : int
	{
		Copy,
		SearchInSpotlight,
		SearchWeb,
		LookUpInDictionary,
		CopyImageToClipboard,
		CopyLinkToClipboard
	}
}
