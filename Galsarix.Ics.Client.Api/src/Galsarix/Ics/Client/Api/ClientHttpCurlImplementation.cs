/*
 * Sends one HTTP request described by the settings and returns its response text inside a single
 * voucher. FetchInvoiceRanges passes straight through to FetchOpenInvoices, which takes the
 * method, URL, credentials and body from the stored settings and hands them to WannabePostman.
 * WannabePostman builds the client, an optional Basic authorization header and the request
 * content, then waits for the response. Exceptions raised inside its try block come back as text
 * rather than being thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.FileFormats;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.HttpClientUtilities;
using Galsarix.Ics.ServiceContracts;

namespace Galsarix.Ics.Client.Api
{
    public class ClientHttpCurlImplementation : IInvoiceRangeFetcher<ClientHttpCurlSettings>
    {
        private log4net.ILog Log { get; } = log4net.LogManager.GetLogger(typeof(ClientHttpCurlImplementation));

        private readonly ClientHttpCurlSettings _settings;

        public ClientHttpCurlImplementation([System.Diagnostics.CodeAnalysis.NotNull] ClientHttpCurlSettings settings)
        {
            // A null settings object is rejected here, so later calls read _settings without
            // checking it.
            _settings = settings ?? throw new ArgumentNullException(nameof(settings));
        }

        public IEnumerable<IVoucher> FetchInvoiceRanges(List<Range> ranges)
        {
            return FetchOpenInvoices(ranges);
        }

        public IEnumerable<IVoucher> FetchOpenInvoices(List<Range> ranges)
        {
            // Only the first range is used. An empty list falls back to Range(1, null), whose
            // formatted start becomes the voucher number.
            var range = ranges.FirstOrDefault() ?? new Range(1, null);
            return new[]
                   {
                       new Voucher
                           {
                               NumberFormatted = range.GetFormattedFrom(),
                               Date = DateTime.Now,
                               Text = _settings.HttpMethod + " " + _settings.Url + Environment.NewLine + Environment.NewLine
                                      + WannabePostman(new HttpMethod(_settings.HttpMethod), _settings.IgnoreInvalidCertificateErrors, _settings.Url, _settings.Username, _settings.Password, _settings.BodyType, _settings.Body, _settings.ContentType),
                           },
                   };
        }

        public static string WannabePostman([System.Diagnostics.CodeAnalysis.NotNull] HttpMethod method, bool ignoreInvalidCertificates, string url, string username, string password, HttpBodyType? httpBodyType, string body, string mediaType)
        {
            // This check sits outside the try block, so a null method throws to the caller instead
            // of being returned as text.
            if (method == null) throw new ArgumentNullException(nameof(method));
            try
            {
                using (var httpClient = ignoreInvalidCertificates
                                            ? HttpClientFactory.Initialize(new CertificateValidationIgnoringHttpClient())
                                            : HttpClientFactory.GetHttpClient())
                {
                    // The header is added only when both username and password are non-empty. For
                    // example, "a" and "b" encode "a:b" to "YTpi".
                    if (username.IsNotNullOrEmpty() && password.IsNotNullOrEmpty())
                    {
                        var authenticationBytes = Encoding.UTF8.GetBytes($"{username}:{password}");
                        httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(authenticationBytes));
                    }

                    var data = httpBodyType == HttpBodyType.RawJson || body == null
                                   ? null
                                   : body.Split('\n')
                                         .Where(r => r.IsNotNullOrWhiteSpace())
                                         .Where(r => r.Contains(':'))
                                         .Select(r =>
                                                 {
                                                     var split = r.Trim()
                                                                  .Split(':');
                                                     if (split.Length != 2) throw new NotSupportedException($"Only one key and one value is allowed per line when using body type: {httpBodyType}");
                                                     return new KeyValuePair<string, string>(split.First(), split.Last());
                                                 })
                                         .ToList();

                    // With a null body, a null body type or an unlisted type, no content is sent.
                    // FormData throws, and that exception is also returned as text.
                    using (var content = body == null ? null : httpBodyType switch
                                         {
                                             HttpBodyType.RawJson     => (HttpContent)new StringContent(body, Encoding.UTF8, mediaType),
                                             HttpBodyType.FormData    => throw new NotSupportedException("FormData is not yet supported"),
                                             HttpBodyType.UrlEncoded  => new FormUrlEncodedContent(data),
                                             _ => null,
                                         })
                    {
                        // GET and DELETE send no content even when a body is set. PATCH uses
                        // SendAsync with a hand-built request. Every branch waits up to 45 seconds
                        // for the response.
                        HttpResponseMessage result =
                            method.Method.ToUpperInvariant() switch
                            {
                                "GET"    => httpClient.GetAsync(url)
                                                      .WaitForResult(TimeSpan.FromSeconds(45)),
                                "POST"   => httpClient.PostAsync(url, content)
                                                      .WaitForResult(TimeSpan.FromSeconds(45)),
                                "DELETE" => httpClient.DeleteAsync(url)
                                                      .WaitForResult(TimeSpan.FromSeconds(45)),
                                "PATCH"  => httpClient.SendAsync(new HttpRequestMessage(method, url) { Content = content })
                                                      .WaitForResult(TimeSpan.FromSeconds(45)),
                                "PUT"    => httpClient.PutAsync(url, content)
                                                      .WaitForResult(TimeSpan.FromSeconds(45)),
                                _        => throw new NotSupportedException($"{nameof(method)}: {method} is not supported"),
                            };

                        result.CheckForSuccess();

                        // A response without content yields null rather than an empty string.
                        return result.Content?.ReadAsStringAsync()
                                    .WaitForResult();
                    }
                }
            }
            catch (Exception exc)
            {
                // The full exception text, including its stack trace, becomes the result.
                return exc.ToString();
            }
        }
    }
}
