/*
 * Holds an account name and type pair, both public fields set at construction.
 */
namespace GarroVik
{
	public class AndroidContactAccount
	{
		public AndroidContactAccount(string strAccountName, string strAccountType)
		{
			this.AccountName = strAccountName;
			this.AccountType = strAccountType;
		}

		public string AccountName;

		public string AccountType;
	}
}
