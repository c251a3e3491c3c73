namespace GarroVik
{
	/// <summary>
	/// The keys of the server's JSON replies to sign-in, the token refresh and the push calls
	/// (AirSocket). The token keys are those AirUser.Convert reads for the same fields.
	/// </summary>
	public static class Key
	{
		public const string CODE = "code";
		public const string DATA = "data";
		public const string D_TOKEN = "d_token";
		public const string USERID = "userid";
		public const string SESSION_TOKEN = "session_token";
		public const string EXPIRE = "expire";
		public const string J_TOEKN = "jtoken";
		public const string J_TOKEN_EXPIRED = "jtoken_expired";
		public const string REFRESH_J_TOKEN = "refresh_jtoken";
		public const string REFRESH_J_TOKEN_EXPIRED = "refresh_jtoken_expired";
		public const string NICKNAME = "nickname";
		public const string Email = "email";
		public const string HAS_PWD = "has_pwd";
		public const string AccountType = "accountType";
		public const string AccountProject = "accountProject";
		public const string PUB_KEY = "pub_key";

		// The version given to a PC found nearby, as the nearby list has always given it.
		public const string OriKey = "999";
	}
}
