using System.Net;
using System.Net.Http;

namespace Galsarix.Ics.Library.HttpClientUtilities
{
    /// <summary>
    /// Hands out HttpClients set up alike; each caller disposes its own client.
    /// </summary>
    public static class HttpClientFactory
    {
        public static HttpClient GetHttpClient() => Initialize(new HttpClient());

        /// <summary>
        /// Makes sure TLS 1.2 can be used (older .NET Framework defaults lack it) and returns the
        /// client.
        /// </summary>
        public static HttpClient Initialize(HttpClient httpClient)
        {
            ServicePointManager.SecurityProtocol |= SecurityProtocolType.Tls12;
            return httpClient;
        }
    }
}
