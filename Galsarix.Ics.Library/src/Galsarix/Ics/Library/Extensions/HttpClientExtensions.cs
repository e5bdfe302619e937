using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Galsarix.Ics.Library.HttpClientUtilities;
using Newtonsoft.Json;

namespace Galsarix.Ics.Library
{
	public static class HttpClientExtensions
	{
		/// <summary>
		/// The times of the requests sent per ThrottleParameters.UniqueIdentifier.
		/// </summary>
		private static readonly ConcurrentDictionary<string, Queue<DateTime>> ThrottledRequests = new ConcurrentDictionary<string, Queue<DateTime>>();

		/// <summary>
		/// Gets the URL and reads the JSON response as T; a status other than success throws.
		/// </summary>
		public static async Task<T> Get<T>(this HttpClient httpClient, string url)
		{
			using (var response = await httpClient.GetAsync(url).ConfigureAwait())
				return await response.ReadJson<T>().ConfigureAwait();
		}

		/// <summary>
		/// Posts the content and reads the JSON response as T; a status other than success throws.
		/// </summary>
		public static async Task<T> Post<T>(this HttpClient httpClient, string url, HttpContent content)
		{
			using (var response = await httpClient.PostAsync(url, content).ConfigureAwait())
				return await response.ReadJson<T>().ConfigureAwait();
		}

		/// <summary>
		/// Posts the object as a JSON body.
		/// </summary>
		public static async Task<T> Post<T>(this HttpClient httpClient, string url, object body)
		{
			using (var content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"))
				return await httpClient.Post<T>(url, content).ConfigureAwait();
		}

		/// <summary>
		/// Gets the URL once fewer than MaxRequestsPerPeriod requests with the same
		/// UniqueIdentifier were sent in the last PeriodLength milliseconds, sleeping SleepInterval
		/// milliseconds at a time until then.
		/// </summary>
		public static async Task<HttpResponseMessage> GetThrottledAsync(this HttpClient httpClient, string url, ThrottleParameters throttleParameters)
		{
			var sent = ThrottledRequests.GetOrAdd(throttleParameters.UniqueIdentifier ?? string.Empty, _ => new Queue<DateTime>());
			while (true)
			{
				lock (sent)
				{
					var now = DateTime.UtcNow;
					while (sent.Count > 0 && (now - sent.Peek()).TotalMilliseconds >= throttleParameters.PeriodLength)
						sent.Dequeue();
					if (sent.Count < throttleParameters.MaxRequestsPerPeriod)
					{
						sent.Enqueue(now);
						break;
					}
				}
				await Task.Delay(throttleParameters.SleepInterval).ConfigureAwait();
			}
			return await httpClient.GetAsync(url).ConfigureAwait();
		}

		/// <summary>
		/// Throws HttpRequestException with the status and the response body unless the status
		/// is a success (2xx).
		/// </summary>
		public static void CheckForSuccess(this HttpResponseMessage response)
		{
			if (response.IsSuccessStatusCode)
				return;
			var body = response.Content == null ? null : response.Content.ReadAsStringAsync().WaitForResult();
			throw new HttpRequestException($"{response.RequestMessage?.Method} {response.RequestMessage?.RequestUri} gave {(int)response.StatusCode} {response.ReasonPhrase}: {body}");
		}

		private static async Task<T> ReadJson<T>(this HttpResponseMessage response)
		{
			response.CheckForSuccess();
			return (await response.Content.ReadAsStringAsync().ConfigureAwait()).DeserializeJson<T>();
		}
	}
}
