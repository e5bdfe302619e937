/*
 * Pulls giros from HoveMedicalSystem web services and yields them as vouchers. GetInvoices logs in
 * and picks the data storage name when none is given. It then fetches giros for each of six
 * statuses in a fixed order and yields those whose giro number falls in any of the given ranges.
 * Each voucher's due date needs a further call to the action service for that giro. The static
 * constructor fills the status list and registers a certificate thumbprint with SslPolicy before
 * any call is made.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library; // Address
using HoveMedicalSystem;

namespace Galsarix.Ics.FileFormats.HoveMedicalSystemX
{
	public class SystemXHelper
	{
		/// <summary>
		/// The array order sets the order in which statuses are queried and vouchers are yielded.
		/// </summary>
		private static readonly SystemXGiroStatus[] Statuses;

		static SystemXHelper()
		{
			Statuses = new[]
				{
					SystemXGiroStatus.Utskrift,
					SystemXGiroStatus.Betalt,
					SystemXGiroStatus.Delbetalt,
					SystemXGiroStatus.Purring1,
					SystemXGiroStatus.Purring2,
					SystemXGiroStatus.Inkassovarsel
				};

			// Accept HTTPS certificate
			SslPolicy.TrustCertificate("7d1fb38407e5991723e9637415365de414671ce9");
		}

		/// <summary>
		/// This is an iterator, so even the argument checks only run once enumeration starts. Each
		/// new enumeration logs in again and repeats every service call.
		/// </summary>
		public static IEnumerable<IVoucher> GetInvoices(string dataStorageName, ICollection<IFormattedRange> ranges, Action<string> debug)
		{
			if (ranges == null)
				throw new ArgumentNullException("ranges");
			if (debug == null)
				throw new ArgumentNullException("debug");

			var loginClient = new LoginClient();

			if (string.IsNullOrEmpty(dataStorageName))
			{
				var names = loginClient.GetAvailableDSNames();
				// Without a configured name, the call only succeeds when the server offers exactly
				// one data storage; otherwise the error lists the choices.
				if (names.Length != 1)
					throw new Exception("DataStorageName must be specified. Available values: " + string.Join(",", names));
				dataStorageName = names.Single();
			}

			var accgiroClient = new AWSBLAccgiro_v1Client();
			var accActionClient = new AWSBLAccaction_v1Client();

			// One authentication object is obtained here and reused for every giro and action call
			// below.
			var authentication = loginClient.GetAuthObject("Galsarix", "<password>", dataStorageName, null);

			foreach (var status in Statuses)
			{
				debug("Exporting invoices with status " + status);
				var giroOnStatus = accgiroClient.GetAccGiroOnStatus((int)status, authentication);
				var accgiroOnStatus = giroOnStatus.Where(giro => ranges.Any(range => range.InRange(giro.Girono)));
				foreach (var giro in accgiroOnStatus)
				{
					// The debtor number uses Payerid unless it is 0, then Accpayerid.
					// SourceEntryId holds Gironr while Number holds Girono. The status the giro
					// was found under is kept in the properties.
					yield return new Voucher
						{
							Amount = Convert.ToDecimal(giro.TotalAmountOnGiro),
							SourceEntryId = giro.Gironr.ToString(CultureInfo.InvariantCulture),
							Number = giro.Girono,
							Debtor = new Debtor
								{
									Number = (giro.Payerid == 0 ? giro.Accpayerid : giro.Payerid).ToString(CultureInfo.InvariantCulture),
									Name = giro.Accgname,
									Address = new Address
										{
											Address1 = giro.Accgadr,
											ZipCode = giro.Accgpnr,
											City = giro.Accgpadr,
										}
								},
							Date = giro.Dato,
							DateDue = GetDueDate(giro, accActionClient, authentication),
							Kid = giro.Kidno,
							Properties = new Dictionary<string, string>
								{
									{"SystemXGiroStatus", status.ToString()}
								}
						};
				}
			}
		}

		private void TestGetPayments()
		{
			var regnClient = new AWSBLRegnbet_v1Client();

			var result = regnClient.GetRegnbetOnRecnr(0, null);

			foreach (var payment in result)
			{
			}
		}

		/// <summary>
		/// Actions are sorted by action date before filtering, so the last remaining one is the
		/// most recently dated. Its Payday becomes the due date.
		/// </summary>
		private static DateTime? GetDueDate(TAWSROBLAccgiro_v1 giro, AWSBLAccaction_v1Client accActionClient, TAuthObj authentication)
		{
			return accActionClient.GetAccactionOnGironr(giro.Gironr, authentication)
					.OrderBy(action => action.Dateaction)

					// Only action with date -> not deleted and has due date
					// Only action after the giros date (need to find the correct action for giros that were printed more than once)
					.Where(action => action.Makulert == "N" && action.PaydaySpecified && action.Payday.Date >= giro.Dato.Date)

					// Last is most relevant if there are multiple actions
					.LastOrDefault()
					.TryGet(a => (DateTime?)a.Payday);
		}
	}
}
