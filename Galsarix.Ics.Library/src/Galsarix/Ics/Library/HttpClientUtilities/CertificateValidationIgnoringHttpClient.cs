using System.Net.Http;

namespace Galsarix.Ics.Library.HttpClientUtilities
{
    /// <summary>
    /// An HttpClient that accepts any server certificate, for servers with self-signed or
    /// expired certificates that a setting says to trust.
    /// </summary>
    public class CertificateValidationIgnoringHttpClient : HttpClient
    {
        public CertificateValidationIgnoringHttpClient() : this(true)
        {
        }

        public CertificateValidationIgnoringHttpClient(bool disposeHandler)
            : base(new HttpClientHandler { ServerCertificateCustomValidationCallback = (message, certificate, chain, errors) => true }, disposeHandler)
        {
        }
    }
}
