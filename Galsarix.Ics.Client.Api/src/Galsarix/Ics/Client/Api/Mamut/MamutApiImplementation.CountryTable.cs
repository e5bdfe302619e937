/*
 * Loads the country table into the shared _countries list once, walking a recordset from gba; a
 * null _countries means not loaded yet.
 */
using Galsarix.Ics.Client.Core;
using Galsarix.Ics.ServiceContracts;
using System;
using System.Collections.Generic;

namespace Galsarix.Ics.Client.Api.Mamut
{
	public partial class MamutApiImplementation : IBookTransactions<MamutApiSettings>
	{
		private void EnsureCountries(dynamic gba)
		{
			if (gba == null) throw new ArgumentNullException(nameof(gba));
			// Returns early once loaded, so later calls skip the query.
			if (_countries != null) return;
			try {
				_countries = new List<MamutCountry>();
				dynamic recordset = gba.executequeryADORS("SELECT COUNTRYID, COUNTRYNAME, COUNTRIES, SUFFIX FROM G_COUNTRY", string.Empty, "ADORS", 1);
				while (!recordset.EOF) {
					_countries.Add(new MamutCountry(recordset.Fields[0].Value, Galsarix.Ics.Library.StringExtensions.TrimSafe(recordset.Fields[1].Value.ToString()), Galsarix.Ics.Library.StringExtensions.TrimSafe(recordset.Fields[2].Value.ToString()), Galsarix.Ics.Library.StringExtensions.TrimSafe(recordset.Fields[3].Value.ToString())));
					// Without advancing, EOF never turns true and the loop never ends.
					recordset.MoveNext();
				}
			}
			catch (Exception x) {
				// Drops a partly filled list so the next call retries the load.
				_countries = null;
				throw new Exception("Failed to load countries", x);
			}
		}
	}
}
