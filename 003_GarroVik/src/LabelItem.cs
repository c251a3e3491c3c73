/*
 * Base item with a label type, which starts as LabelType.None until set.
 */
namespace GarroVik
{
	public class LabelItem : BaseItem
	{
		public LabelItem()
		{
			this.labelType = LabelType.None;
		}

		public LabelType LabelType
		{
			get
			{
				return this.labelType;
			}
			set
			{
				this.labelType = value;
			}
		}

		private LabelType labelType;
	}
}
