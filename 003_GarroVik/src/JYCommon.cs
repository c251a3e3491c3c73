namespace GarroVik
{
	/// <summary>
	/// The keys of the signed-in user's record that AirConfig saves as one JSON object
	/// (SaveUserInfo) and reads back (InitUserInfo). Changing a value loses what was saved under it.
	/// </summary>
	public static class JYCommon
	{
		public const string USER_ACCOUNT = "user_account";
		public const string AutoTolen = "auto_token";
		public const string AccountID = "account_id";
		public const string PublicKey = "public_key";
		public const string PrivateKey = "private_key";
	}
}
