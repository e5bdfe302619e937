/*
 * Looks up Norwegian companies in the enhetsregisteret dataset of the Difi JSON API. Search takes
 * an organisation number, keeps only its digits and requires exactly nine. It caches each answer
 * in a static dictionary for the life of the process, including a null answer when no entry was
 * found. SearchByName sends a cleaned query and returns at most ten companies closest to the given
 * name. The two classes below map the JSON fields through Json.NET attributes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Galsarix.Ics.Library;
using Newtonsoft.Json;

namespace Galsarix.Ics.FileFormats.Difi
{
	public class DifiCompanyInformation
	{
		private static readonly Dictionary<string, DifiCompany> Companies = new Dictionary<string, DifiCompany>();

		public static DifiCompany Search(string organisationNumber)
		{
			if (string.IsNullOrEmpty(organisationNumber))
				throw new ArgumentNullException("organisationNumber");
			// Separators are dropped, so "123 456 789" becomes "123456789".
			var number = ParseOrganisationNumber(organisationNumber);
			if (number.Length != 9)
				throw new Exception("Invalid organisation number: " + organisationNumber);

			DifiCompany company;
			// A cached null also returns here, so a number once found missing is not requested
			// again.
			if (Companies.TryGetValue(number, out company))
				return company;

			string json;
			using (var client = new WebClient { Encoding = Encoding.UTF8 })
			{
				json = client.DownloadString("https://hotell.difi.no/api/json/brreg/enhetsregisteret?orgnr=" + number);
			}

			company = JsonConvert.DeserializeObject<DifiCompanySearchResult>(json)
				.Single;
			
			Companies[number] = company;
			return company;
		}

		private static string ParseOrganisationNumber(string organisationNumber)
		{
			return new string(organisationNumber.Where(Char.IsNumber).ToArray());
		}

		public static IEnumerable<DifiCompany> SearchByName(string name)
		{
			// Names shorter than two characters return an empty array without any request.
			if (string.IsNullOrEmpty(name) || name.Length < 2)
				return new DifiCompany[0];
			// Only letters, digits and spaces are kept, so "A/S Foo" is sent as "AS Foo".
			var trimmedName = new string(name.Where(c => char.IsLetter(c) || c.IsNumber() || c == ' ').ToArray()).Trim();
			var url = "http://hotell.difi.no/api/json/brreg/enhetsregisteret?query=" + Uri.EscapeDataString(trimmedName);

			string json;
			using (var webClient = new WebClient { Encoding = Encoding.UTF8 })
			{
				json = webClient.DownloadString(url);
			}

			// Entries are ranked by Levenshtein distance between lower-cased names and the raw
			// input, not the cleaned query. The ten closest are then reordered by name.
			return JsonConvert.DeserializeObject<DifiCompanySearchResult>(json).Companies.OrderBy(c => c.Name.ToLower().LevenshteinDistance(name.ToLower())).Take(10).OrderBy(_ => _.Name).ToArray();
		}
	}

	public class DifiCompanySearchResult
	{
		[JsonProperty("Entries")]
		public DifiCompany[] Companies { get; set; }

		public DifiCompany Single
		{
			// SingleOrDefault gives null for no entries and throws when more than one entry comes
			// back.
			get { return Companies.SingleOrDefault(); }
		}
	}

	public class DifiCompany
	{
		[JsonProperty("navn")]
		public string Name { get; set; }

		[JsonProperty("orgnr")]
		public string OrganisationNumber { get; set; }

		[JsonProperty("forretningsadr")]
		public string CompanyAddress { get; set; }

		[JsonProperty("forradrpostnr")]
		public string CompanyPostalCode { get; set; }

		[JsonProperty("forradrpoststed")]
		public string CompanyCity { get; set; }

		[JsonProperty("forradrland")]
		public string CompanyCountry { get; set; }

		[JsonProperty("postadresse")]
		public string PostalAddress { get; set; }

		[JsonProperty("ppostnr")]
		public string PostalPostalCode { get; set; }

		[JsonProperty("ppoststed")]
		public string PostalCity { get; set; }

		[JsonProperty("ppostland")]
		public string PostalCountry { get; set; }

		/// <summary>
		/// True only for exactly "J". Any other value or null gives false.
		/// </summary>
		public bool VatRegistered { get { return VatAsString == "J"; } }
		
		[JsonProperty("regimva")]
		public string VatAsString { get; set; }

		[JsonProperty("organisasjonsform")]
		public string OrganisationType { get; set; }

		/// <summary>
		/// A registered company gets "MVA" appended, so "123456789" becomes "123456789MVA".
		/// </summary>
		public string VatNumber { get { return VatRegistered ? OrganisationNumber + "MVA" : OrganisationNumber; } }
	}

}
