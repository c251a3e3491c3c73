namespace GarroVik
{
	/// <summary>
	/// Codes of the server's reply to a registration, as AirSignUp.Code holds them.
	/// </summary>
	public static class AirRegisterServerCode
	{
		public const string Maintenance = "-6";
		// Submitted too often.
		public const string InterfaceAstrict = "-11";
		public const string VerificationCodeEfficacy = "-12";
		public const string VerificationCodeFailed = "-13";
		public const string EmailEmpty = "201";
		public const string EmailExist = "202";
		public const string EmailFormatFailed = "203";
		public const string PasswordEmpty = "301";
		public const string PasswordFormatFailed = "302";
		public const string PasswordVerificationFailed = "303";
		// The nickname is a sensitive word.
		public const string NickMecism = "402";
		// Guessed: no file gives these four codes; each takes the next free code of its series.
		public const string AccountUnavailable = "204";
		public const string EmailValidTimeout = "205";
		public const string OperateFrequency = "-14";
		public const string InvalidNickname = "403";
	}
}
