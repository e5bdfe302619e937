using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.HttpClientUtilities;
using Newtonsoft.Json.Linq;

namespace Galsarix.Ics.Client.Api.InforM3
{
    /// <summary>
    /// One sign-in to the Infor ION API. With a token URL the user gets a bearer token by the OAuth2 password grant
    /// (the basic auth override, when set, carries the client credentials); without one each call uses basic auth.
    /// The token is kept for the life of the context.
    /// </summary>
    public class InforM3Context
    {
        private readonly string _tokenUrl;
        private readonly string _username;
        private readonly string _password;
        private readonly Action<string> _debug;
        private readonly bool _ignoreCertificateValidationErrors;
        private readonly string _basicAuthUsername;
        private readonly string _basicAuthPassword;
        private string _accessToken;

        public InforM3Context(string baseUrl, string tokenUrl, string username, string password, string companyCode, string companyDivisionCode, Action<string> debug, bool ignoreCertificateValidationErrors, string basicAuthUsername, string basicAuthPassword, byte apiVersion, DateTime startDate)
        {
            BaseUrl = baseUrl.IfNotNullOrWhiteSpace() ?? throw new ArgumentNullException(nameof(baseUrl));
            _tokenUrl = tokenUrl;
            _username = username;
            _password = password;
            CompanyCode = companyCode;
            CompanyDivisionCode = companyDivisionCode;
            _debug = debug;
            _ignoreCertificateValidationErrors = ignoreCertificateValidationErrors;
            _basicAuthUsername = basicAuthUsername;
            _basicAuthPassword = basicAuthPassword;
            ApiVersion = (InforM3ApiVersion)apiVersion;
            StartDate = startDate;
        }

        public string BaseUrl { get; }
        public string CompanyCode { get; }
        public string CompanyDivisionCode { get; }
        public DateTime StartDate { get; }
        public InforM3ApiVersion ApiVersion { get; }

        public void Debug(string message)
        {
            _debug?.Invoke(message);
        }

        /// <summary>
        /// Version 1 answers are read as XML, version 2 answers as JSON.
        /// </summary>
        public async Task<string> GetString(string url, CancellationToken cancellationToken)
        {
            using (var httpClient = CreateHttpClient())
            {
                httpClient.DefaultRequestHeaders.Authorization = _tokenUrl.IsNullOrEmpty()
                                                                     ? Basic(_basicAuthUsername.GetValueOrDefault(_username), _basicAuthPassword.GetValueOrDefault(_password))
                                                                     : new AuthenticationHeaderValue("Bearer", await GetAccessToken(cancellationToken).ConfigureAwait(false));
                httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue(ApiVersion == InforM3ApiVersion.Version1 ? "application/xml" : "application/json"));
                using (var response = await httpClient.GetAsync(url, cancellationToken).ConfigureAwait(false))
                {
                    var content = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new HttpRequestException($"{(int)response.StatusCode} {response.ReasonPhrase} from {url}{Environment.NewLine}{content.MaxLength(1000)}");
                    }
                    return content;
                }
            }
        }

        private async Task<string> GetAccessToken(CancellationToken cancellationToken)
        {
            if (_accessToken != null)
            {
                return _accessToken;
            }
            Debug("Getting token from " + _tokenUrl);
            using (var httpClient = CreateHttpClient())
            using (var content = new FormUrlEncodedContent(new Dictionary<string, string> { { "grant_type", "password" }, { "username", _username }, { "password", _password } }))
            {
                if (_basicAuthUsername.IsNotNullOrEmpty())
                {
                    httpClient.DefaultRequestHeaders.Authorization = Basic(_basicAuthUsername, _basicAuthPassword);
                }
                using (var response = await httpClient.PostAsync(_tokenUrl, content, cancellationToken).ConfigureAwait(false))
                {
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        throw new HttpRequestException($"Failed to get a token from {_tokenUrl}: {(int)response.StatusCode} {response.ReasonPhrase}{Environment.NewLine}{body.MaxLength(1000)}");
                    }
                    return _accessToken = (string)JObject.Parse(body)["access_token"] ?? throw new Exception("No access_token in the answer from " + _tokenUrl);
                }
            }
        }

        private HttpClient CreateHttpClient()
        {
            return _ignoreCertificateValidationErrors ? new CertificateValidationIgnoringHttpClient(false) : new HttpClient();
        }

        private static AuthenticationHeaderValue Basic(string username, string password)
        {
            return new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(username + ":" + password)));
        }
    }
}
