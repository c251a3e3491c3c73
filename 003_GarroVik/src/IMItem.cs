/*
 * A ContactItem for an instant-messaging entry, adding an IMType and a custom type string; the
 * string starts empty while IMType keeps its default value.
 */
namespace GarroVik
{
	public class IMItem : ContactItem
	{
		private IMType imType;

		private string imCustom;

		public IMType IMType
		{
			get
			{
				return imType;
			}
			set
			{
				imType = value;
			}
		}

		public string IMCustom
		{
			get
			{
				return imCustom;
			}
			set
			{
				imCustom = value;
			}
		}

		public IMItem()
		{
			imCustom = string.Empty;
		}
	}
}
