// Stand-in for Apple's frameworks (Xamarin.Mac): NSError, a domain, a code and a description.
namespace Foundation
{
	public partial class NSError : NSObject
	{
		readonly string description;

		public NSError () { Domain = string.Empty; }

		public NSError (NSString domain, nint code, NSDictionary userInfo = null)
			: this (domain, code, userInfo, null)
		{
		}

		internal NSError (NSString domain, nint code, NSDictionary userInfo, string description)
		{
			Domain = domain;
			Code = code;
			UserInfo = userInfo ?? new NSDictionary ();
			this.description = description;
		}

		public string Domain { get; private set; }
		public nint Code { get; private set; }
		public NSDictionary UserInfo { get; private set; }

		public string LocalizedDescription {
			get { return description ?? string.Format ("The operation couldn’t be completed. ({0} error {1}.)", Domain, Code); }
		}

		public static NSError FromDomain (NSString domain, nint code) { return new NSError (domain, code, null); }

		public override string Description { get { return LocalizedDescription; } }

		public override string ToString ()
		{
			return string.Format ("Error Domain={0} Code={1} \"{2}\"", Domain, Code, LocalizedDescription);
		}
	}
}
