/*
 * Holds the settings and session for a web API addressed as BaseUrl/LanguageCode/CompanyNumber,
 * and runs paged queries against it. PostQuery gets a client from GetHttpClient, which logs in
 * through GetSessionId only while no session id is stored, then sets that id as a header on the
 * client it returns. Query options are POSTed as form-encoded fields, one page of 1000 rows at a
 * time, until a short page comes back. Translations for five fixed phrase ids and the country list
 * are loaded through functions the caller passes in, blocking on the task, and then kept in
 * fields.
 */
using Galsarix.Ics.Client.Api.MonitorG5.ApiClasses;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.HttpClientUtilities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;

namespace Galsarix.Ics.Client.Api.MonitorG5
{
    public class MonitorG5Context
    {
        #region Standards

        /// <summary>
        /// These ids are the set GetTranslations passes to its load function.
        /// </summary>
        public const long PartialInvoicePhraseId = 662;
        public const long InvoiceOnDeliveryPhraseId = 664;
        public const long AdvanceInvoicePhraseId = 667;
        public const long ArticleNumberPhraseId = 47;
        public const long Gs1CodePhraseId = 48;

        #endregion Standards

        #region Fields

        /// <summary>
        /// Passed to GetValueOrDefault as the fallback when the constructor gets no language code.
        /// </summary>
        private const string DefaultLanguage = "SV";

        /// <summary>
        /// An empty collection counts as not loaded, so if the loader returns nothing it runs again
        /// on the next GetTranslations call.
        /// </summary>
        private IReadOnlyCollection<MonitorG5FormReportTranslation> _translations =
            new List<MonitorG5FormReportTranslation>();

        /// <summary>
        /// As with _translations, an empty result from the loader makes the next GetCountry call
        /// load again.
        /// </summary>
        private IReadOnlyCollection<MonitorG5Country> _countries = new List<MonitorG5Country>();

        #endregion Fields

        #region Construction

        public MonitorG5Context(
            string baseUrl,
            string username,
            string password,
            string languageCode,
            string companyNumber,
            string sessionId,
            bool forceRelogin,
            bool ignoreCertificateValidationErrors,
            int? characterPositionOfCustomerDeliveryOption,
            int? characterPositionOfOrderNoFactoring,
            DateTime startDate)
        {
            // Required strings throw ArgumentNullException when IfNotNullOrWhiteSpace yields null.
            // SessionId may be null, and then the first GetHttpClient call logs in.
            BaseUrl = baseUrl.IfNotNullOrWhiteSpace() ?? throw new ArgumentNullException(nameof(baseUrl));
            Username = username.IfNotNullOrWhiteSpace() ?? throw new ArgumentNullException(nameof(username));
            Password = password.IfNotNullOrWhiteSpace() ?? throw new ArgumentNullException(nameof(password));
            LanguageCode = languageCode.GetValueOrDefault(DefaultLanguage);
            CompanyNumber = companyNumber.IfNotNullOrWhiteSpace() ?? throw new ArgumentNullException(nameof(companyNumber));
            ForceRelogin = forceRelogin;
            SessionId = sessionId;
            IgnoreCertificateValidationErrors = ignoreCertificateValidationErrors;
            CharacterPositionOfCustomerDeliveryOption = characterPositionOfCustomerDeliveryOption;
            CharacterPositionOfOrderNoFactoring = characterPositionOfOrderNoFactoring;
            StartDate = startDate;
        }

        #endregion Construction

        #region Properties

        public string BaseUrl { get; }
        public string Username { get; }
        public string Password { get; }
        public string LanguageCode { get; }
        public string CompanyNumber { get; }
        public bool ForceRelogin { get; }
        public bool IgnoreCertificateValidationErrors { get; }
        /// <summary>
        /// Written only by GetHttpClient, so the first login's id is reused for the life of this
        /// object.
        /// </summary>
        public string SessionId { get; private set; }
        public int? CharacterPositionOfCustomerDeliveryOption { get; }
        public int? CharacterPositionOfOrderNoFactoring { get; }
        public DateTime StartDate { get; }

        #endregion Properties

        #region Public methods

        /// <summary>
        /// Collects every page into one list. For 2500 matching rows, the requests use $skip 0,
        /// 1000 and 2000, and the third returns 500 rows and ends the loop. For exactly 1000 rows,
        /// a second request with $skip 1000 returns 0 rows.
        /// </summary>
        public async Task<IEnumerable<T>> PostQuery<T>(
            string urlPath, string filter = null, string expand = null, string select = null)
        {
            using (var httpClient = await GetHttpClient())
            {
                var result = new List<T>();
                var skip = 0;
                var process = true;
                var requestUrl = $"{BaseUrl}/{LanguageCode}/{CompanyNumber}/api/v1/{urlPath}";

                var requestParameters = new Dictionary<string, string>();

                requestParameters.AddOrCreateIfNotNullOrEmpty("$filter", filter);
                requestParameters.AddOrCreateIfNotNullOrEmpty("$expand", expand);
                requestParameters.AddOrCreateIfNotNullOrEmpty("$select", select);

                // This page size must match the 1000 used to advance skip and to spot the last
                // page.
                requestParameters.Add("$top", 1000.ToString());

                while (process)
                {
                    // The indexer overwrites $skip on each pass, so one dictionary serves every
                    // request.
                    requestParameters["$skip"] = skip.ToString();

                    using (var content = new FormUrlEncodedContent(requestParameters))
                    {
                        var c = (await httpClient
                            .Post<IEnumerable<T>>(requestUrl, content)
                            .ConfigureAwait()).ToReadOnlyCollection();

                        result.AddRange(c);

                        // checked makes a huge skip throw OverflowException instead of wrapping to
                        // a negative offset.
                        skip = checked(skip + 1000);
                        // A page shorter than $top means the server has no more rows.
                        process = c.Count == 1000;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// The caller owns the returned client and must dispose it. The session id is resolved
        /// before the header is added, so the header always carries a value.
        /// </summary>
        public async Task<HttpClient> GetHttpClient()
        {
            var httpClient = IgnoreCertificateValidationErrors ?
                new CertificateValidationIgnoringHttpClient(false) :
                new HttpClient();

            if (SessionId.IsNullOrEmpty())
            {
                SessionId = await GetSessionId();
            }

            httpClient.DefaultRequestHeaders.Add("X-Monitor-SessionId", SessionId);

            return httpClient;
        }

        #endregion Public methods

        #region Private methods

        /// <summary>
        /// Posts the credentials to the login path on a separate client, which is disposed here.
        /// </summary>
        private async Task<string> GetSessionId()
        {
            using (var httpClient = IgnoreCertificateValidationErrors ?
                new CertificateValidationIgnoringHttpClient(false) :
                new HttpClient())
            {
                var authRequest = new MonitorG5AuthRequest
                {
                    Username = Username,
                    Password = Password,
                    ForceRelogin = ForceRelogin,
                };

                var response = await httpClient.Post<MonitorG5AuthResponse>(
                    $"{BaseUrl}/{LanguageCode}/{CompanyNumber}/login", authRequest).ConfigureAwait();

                // An existing active session is preferred: the first one's identifier is returned
                // and the new SessionId is ignored.
                if (response.ActiveSessions.IsNotNullOrEmpty())
                {
                    return response.ActiveSessions.First().SessionIdentifier;
                }

                if (response.SessionId.IsNullOrEmpty())
                {
                    throw new Exception("Something went wrong while generating session");
                }

                return response.SessionId;
            }
        }

        #endregion Private methods

        #region Translations

        /// <summary>
        /// WaitForResult blocks the calling thread until the loader finishes, and later calls
        /// return the cached list.
        /// </summary>
        public IReadOnlyCollection<MonitorG5FormReportTranslation> GetTranslations(
            Func<MonitorG5Context, long[], Task<IReadOnlyCollection<MonitorG5FormReportTranslation>>> loadFunc)
        {
            if (_translations.IsNullOrEmpty())
            {
                _translations = loadFunc(
                    this,
                new[] { PartialInvoicePhraseId, InvoiceOnDeliveryPhraseId, ArticleNumberPhraseId, Gs1CodePhraseId, AdvanceInvoicePhraseId })
                    .WaitForResult()
                    .ToReadOnlyCollection();
            }

            return _translations;
        }

        #endregion

        #region country

        public MonitorG5Country GetCountry(
            long countryId, Func<MonitorG5Context, Task<IEnumerable<MonitorG5Country>>> loadFunc)
        {
            if (_countries.IsNullOrEmpty())
            {
                _countries = loadFunc(this)
                    .WaitForResult()
                    .ToReadOnlyCollection();
            }

            // Returns the default value when no country has the given id.
            return _countries.FirstOrDefault(c => c.Id == countryId);
        }

        #endregion
    }
}
