// Stand-in for Apple's frameworks (Xamarin.Mac): Security's server trust. Evaluate checks the server's certificate chain with .NET's X509Chain.
using System;
using System.Security.Cryptography.X509Certificates;

namespace Security
{
	public enum SecTrustResult
	{
		Invalid,
		Proceed,
		Confirm,
		Deny,
		Unspecified,
		RecoverableTrustFailure,
		FatalTrustFailure,
		ResultOtherError,
	}

	public partial class SecTrust : IDisposable
	{
		readonly X509Certificate2 certificate;

		public SecTrust (X509Certificate2 certificate) { this.certificate = certificate; }

		// Unspecified is Apple's answer for a chain that is valid and that the user has not ruled on.
		public SecTrustResult Evaluate ()
		{
			if (certificate == null)
				return SecTrustResult.Invalid;
			using (var chain = new X509Chain ())
				return chain.Build (certificate) ? SecTrustResult.Unspecified : SecTrustResult.RecoverableTrustFailure;
		}

		public void Dispose () { }
	}
}
