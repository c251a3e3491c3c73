/*
 * Holds a label and an address for one contact entry, both stored through write-only properties
 * backed by private fields.
 */
namespace quameVik.Android
{
	public class AddressItem
	{
	    private string mLabel;
	    private string mAddress;
        public string Label
        {
            set
            {
                this.mLabel = value;
            }
        }
        public string Address
        {
            set
            {
                this.mAddress = value;
            }
        }


       
	}
}
