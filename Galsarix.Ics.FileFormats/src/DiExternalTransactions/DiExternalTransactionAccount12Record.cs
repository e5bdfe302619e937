/*
 * Splits the country field of an account-register 12 line into a code and a name when it starts
 * with a two-character code and a space.
 */
namespace Galsarix.Ics.FileFormats.DiExternalTransactions
{
	public class DiExternalTransactionAccount12Record : DiExternalTransactionRecord
	{
		public DiExternalTransactionAccount12Record(DiExternalTransactionRecord record)
			: base(record.Raw)
		{
		}

		string CountryWithCode
		{
			get { return this.GetString(9, 38); }
		}

		public string CountryCode
		{
			get
			{
				string val = CountryWithCode;

				if (this.IsCorrectlyFormatted(val))
					return val.Substring(0, 2);

				return null;
			}
		}

		public string Country
		{
			get
			{
				string val = CountryWithCode;

				if (this.IsCorrectlyFormatted(val))
					return val.Substring(3).TrimEnd();

				return val;
			}
		}

		/// <summary>
		/// The field is treated as well formed when it is longer than four characters and its third
		/// character is a space. "NO Norge" gives code "NO" and name "Norge", while "Norge" gives a
		/// null code and the whole text as the name.
		/// </summary>
		private bool IsCorrectlyFormatted(string countryWithCode)
		{
			return countryWithCode.Length > 4 && countryWithCode.Substring(2, 1) == " ";
		}
	}
}
