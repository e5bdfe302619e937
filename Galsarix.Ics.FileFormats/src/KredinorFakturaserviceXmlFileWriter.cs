/*
 * Builds one XML document from a set of vouchers and writes it to the stream. Vouchers that are
 * cash invoices or flagged for no monitoring (on the voucher or its debtor) are dropped first. The
 * rest are grouped by debtor number, and each group gives one "Kunde" element followed by one
 * "Faktura" element per voucher. The root closes with the customer and invoice counts. Amounts are
 * converted to NOK through the injected rate provider, and dates and amounts go through the two
 * private ToString helpers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;
using Galsarix.Ics.FileFormats.Xml;

namespace Galsarix.Ics.FileFormats
{
	/// <summary>
	/// Produces an XML file for Kredinor Fakturaservice
	/// </summary>
	public class KredinorFakturaserviceXmlFileWriter : IVoucherFileWriter
	{
		/// <inheritdoc />
		public KredinorFakturaserviceXmlFileWriter([NotNull] ICurrencyRateProvider currencyRates)
		{
			_currencyRates = currencyRates ?? throw new ArgumentNullException(nameof(currencyRates));
		}

		private readonly ICurrencyRateProvider _currencyRates;

		/// <summary>Client number</summary>
		/// <remarks>64 chars max</remarks>
		public string ClientNumber { get; set; }

		/// <summary>Default value for the FakturaType field in the XML file. Can be overridden on each voucher by using the custom property Kredinor.FakturaType</summary>
		/// <remarks>24 chars max</remarks>
		[Description("Default value for the FakturaType field in the XML file. Can be overridden on each voucher by using the custom property Kredinor.FakturaType")]
		public string InvoiceType { get; set; }

		/// <inheritdoc />
		public void Write([NotNull]Stream stream, [NotNull] IEnumerable<IVoucher> vouchers)
		{
			// Scales the rate from VatRateMapping before formatting, so a returned 0.25 would be
			// written as 25.00.
			const int mvaRateMultiplicator = 100;

			if (vouchers == null)
				throw new ArgumentNullException(nameof(vouchers));

			// A voucher without a Debtor stops the whole write. A null CashInvoice or NoMonitoring
			// flag counts as false, so that voucher is kept.
			var filtered = vouchers.Where(i =>
				{
					if (i.Debtor == null)
						throw new Exception("Debtor was not set on " + i);

					return (!i.CashInvoice.GetValueOrDefault() && !i.NoMonitoring.GetValueOrDefault() && !i.Debtor.NoMonitoring.GetValueOrDefault());
				}).ToReadOnlyCollection();

			var writer = new XmlTextWriter(stream, System.Text.Encoding.GetEncoding(1252)) { Formatting = Formatting.Indented };
			using (writer)
			{
				// Holds the children of the root "Oppdrag" in output order: the header, then each
				// debtor's "Kunde" and its "Faktura" elements, then the totals.
				var elements = new List<XElement>();

				elements.Add("Avsender", ClientNumber);
				elements.Add("Dato-oppdrag", ToString(DateTime.Today));

				int customerCount = 0;
				int invoiceCount = 0;

				// LINQ grouping keeps the order in which each debtor number first appears.
				foreach(var voucherGroup in filtered.GroupBy(v => v.Debtor.Number))
				{
					try
					{
						// When vouchers with the same number carry different debtor details, the
						// last voucher's debtor supplies the customer data.
						var debtor = voucherGroup.Last().Debtor;

						customerCount++;
						// Address is dereferenced without a check, so a missing address fails
						// inside the debtor wrapper.
						elements.Add("Kunde",

							new XElement("Kundenr", debtor.Number),
							new XElement("Foretaksnr", debtor.OrganisationNumber),
							new XElement("Navn", debtor.Name),
							new XElement("PdfFaktura", debtor.Email),
							new XElement("Postadresse",
										 new XElement("Adresse1", debtor.Address.Address1),
										 new XElement("Adresse2", debtor.Address.Address2),
										 new XElement("Landkode", debtor.Address.CountryCode),
										 new XElement("Postnr", debtor.Address.ZipCode),
										 new XElement("Poststed", debtor.Address.City)),
							new XElement("Kommunikasjon",
										 new XElement("TLF", debtor.Phone),
										 new XElement("MOB", debtor.CellPhone),
										 new XElement("EML", debtor.Email))
						     );

						foreach(var voucher in voucherGroup)
						{
							// The inner wrapper names the voucher and the outer one names the
							// debtor, so a failure carries both in its exception chain.
							try
							{
								string currency = voucher.Currency.GetValueOrDefault("NOK");
								invoiceCount++;

								List<XElement> faktureElements = new List<XElement>();
								faktureElements.Add(new XElement("Kundenr", debtor.Number));
								faktureElements.Add(new XElement("Fakturanr", voucher.NumberFormatted));

								faktureElements.Add(new XElement("FakturaType", voucher.Properties.TryGet("Kredinor.FakturaType").GetValueOrDefault(InvoiceType)));
								faktureElements.Add(new XElement("KID", voucher.Kid));

								faktureElements.Add(new XElement("FaktDato", ToString(voucher.Date)));
								faktureElements.Add(new XElement("ForfDato", ToString(voucher.DateDue)));


								// The rate and the NOK total are both looked up at the voucher
								// date. For a NOK voucher the rate is NOK to NOK.
								faktureElements.Add(new XElement("Belop",
																 new XElement("ValutaKode", currency),
																 new XElement("FaktTotal", ToString(voucher.Amount)),
																 new XElement("Valutakurs", ToString(_currencyRates.GetCurrencyRate(voucher.Date, currency, "NOK"))),
																 new XElement("FaktTotalNOK", ToString(_currencyRates.Convert(voucher.Amount, currency, "NOK", voucher.Date))),
																 new XElement("MvaTotal", ToString(voucher.VatAmount))
									));

								faktureElements.Add(new XElement("KryssesMot", voucher.CreditInvoiceNumber));
								faktureElements.Add(new XElement("DeresRef", voucher.DebtorReference));

								// Poststed joins zip and city and trims the result, so zip "0150"
								// with no city becomes "0150" with no trailing space.
								if(voucher.DeliveryAddress.IsNotNullOrEmpty(true))
									faktureElements.Add(new XElement("LevAdr",
																	 new XElement("Navn", voucher.DeliveryAddress.Name),
																	 new XElement("Adresse1", voucher.DeliveryAddress.Address1),
																	 new XElement("Adresse2", voucher.DeliveryAddress.Address2),
																	 new XElement("Poststed", (voucher.DeliveryAddress.ZipCode + " " + voucher.DeliveryAddress.City).Trim())));

								// When Lines is null, neither "FakturaLinje" nor "AntFaktLinje" is
								// written.
								if(voucher.Lines != null)
								{
									var lineNumber = 0;
									foreach(var line in voucher.Lines)
									{
										lineNumber++;
										// An explicit discount wins. Otherwise it is computed only
										// when quantity, net unit price and net amount are all
										// present, and left null if not.
										var discount = line.DiscountPercentage ?? (line.Quantity != null && line.NetUnitPrice != null && line.NetAmount != null ? line.GetDiscountPercentage() : (decimal?)null);

										// A null value gives an empty element rather than leaving
										// it out. Without a quantity, Antall is -1 for a negative
										// amount and 1 otherwise, so an amount of -200 gives
										// "-1.00".
										faktureElements.Add("FakturaLinje",
															new XElement("Linjenr", lineNumber),
															new XElement("Varenr", line.ProductNumber),
															new XElement("Beskrivelse", line.Text),
															new XElement("Enhet", line.UnitCode),
															new XElement("Antall", ToString(line.Quantity ?? (line.Amount < 0 ? -1 : 1))),
															new XElement("Pris", ToString(line.GetNetUnitPrice())),
															new XElement("RabSats", ToString(discount)),
															new XElement("MvaPliktig", line.VatAmount != null ? (line.VatAmount.Value != 0 ? "J" : "N") : null),
															new XElement("NettoBelop", ToString(line.NetAmount)),
															new XElement("MvaSats", ToString((line.NetAmount == null && line.VatAmount == null) ? (decimal?)null : VatRateMapping.GetRoundedRate(line.NetAmount, line.VatAmount, voucher.Date, "NO") * (decimal)mvaRateMultiplicator)),
															new XElement("MvaBelop", ToString(line.VatAmount))
									);
									}

									// lineNumber starts at 1, so after the loop it equals the
									// number of lines written.
									faktureElements.Add("AntFaktLinje", lineNumber);
								}

								elements.Add(new XElement("Faktura", faktureElements));																
								
							}
							catch(Exception ex)
							{
								throw new Exception("Failed to write " + voucher.GetName(), ex);
							}
						}
					}
					catch(Exception ex)
					{
						throw new Exception("Failed to write debtor " + voucherGroup.Key, ex);
					}
				}
						
				// customerCount counts distinct debtor numbers and invoiceCount counts vouchers
				// that passed the filter.
				elements.Add("AntKunde", customerCount);
				elements.Add("AntFaktura", invoiceCount);

				var xElement = new XElement("Oppdrag", elements);
				var document = new XDocument(new XDeclaration("1.0", "iso-8859-1", "yes"), xElement);
				document.Save(writer);

			}
		}


        /// <summary>
        /// Formats as "yyyy-MM-dd". Null gives null, which leaves an empty element.
        /// </summary>
        [return: MaybeNull]
        static string ToString(DateTime? date)
		{
			if (date == null)
				return null;

			return date.Value.ToString("yyyy-MM-dd");
		}

        /// <summary>
        /// Always two decimals with a period, whatever the current culture. For example, 25 gives
        /// "25.00" and 12.345 gives "12.35".
        /// </summary>
        [return: MaybeNull]
        static string ToString(decimal? amount)
		{
			if (amount == null)
				return null;

			return amount.Value.ToString("0.00", CultureInfo.InvariantCulture);
		}
    }
}
