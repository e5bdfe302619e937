/*
 * Reads an XML invoice export into vouchers, one voucher for each KundeId element found anywhere
 * in the document. Header data such as customer, address, references and due date comes from
 * FakturaHode, and totals and Kid come from FakturaFot. Lines are collected from every
 * FakturaLinje under Ordre elements. Amounts are parsed with the public AmountFormat culture,
 * while dates and quantities always use the invariant culture.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Galsarix.Ics.Library;
using Galsarix.Ics.FileFormats.Xml;

namespace Galsarix.Ics.FileFormats
{
	/// <summary>
	/// Reads the invoice files that come from the accounting system from Hogia. We tested it with these two version:
	/// Webserverversion: 10.84.0019
	/// Uniweb: 10.84.1006
	/// </summary>
	[FileFormatType(FileFormatType.Xml)]
	public class HogiaUnitechXmlFileReader : IInvoiceFileReader
	{
		public IEnumerable<IVoucher> Read(Stream stream)
		{
			// An empty stream yields no vouchers rather than failing inside the XML loader.
			if (stream.Length == 0)
				yield break;

			using var reader = XmlReader.Create(stream);
			var doc = XElement.Load(reader);
			foreach (var customer in doc.Descendants("KundeId"))
			{
				// Single throws unless each KundeId holds exactly one FakturaHode and one
				// FakturaFot.
				var customerElem = customer.Descendants("FakturaHode").Single();
				var invoiceElem = customer.Descendants("FakturaFot").Single();

				yield return new Voucher
				{
					Debtor = new Debtor
					{
						Number = customer.Attribute("KundeNr").Value,
						Name = customerElem.GetElementValue("KundeNavn"),
						OrganisationNumber = (customerElem.GetElementValue("KundensOrganisasjonsNr") ?? "").TrimStart('0'),
						Address = new Address
						{
							Address1 = customerElem.GetElementValue("KundeAdresse1"),
							Address2 = customerElem.GetElementValue("KundeAdresse2"),
							ZipCode = customerElem.GetElementValue("KundeStedNr"),
							City = customerElem.GetElementValue("KundeSted"),
							CountryCode = customerElem.GetElementValue("KundeLandKode"),
							Country = customerElem.GetElementValue("KundeLand")
						}
					},
					NumberFormatted = customer.Attribute("FakturaNr").Value,
					Date = ParseDate(customer.Attribute("FakturaDato").Value),
					Currency = customerElem.GetElementValue("ValutaKode"),
					DebtorReference = customerElem.GetElementValue("DeresRef"),
					DateDue = ParseDate(customerElem.GetElementValue("ForfallsDato")),
					Text = customerElem.GetElementValue("Melding"),
					Kid = invoiceElem.GetElementValue("Kid"),
					VatAmount = invoiceElem.GetElementValue("MvaBeløp").ToDecimal(AmountFormat),
					NetAmount = invoiceElem.GetElementValue("NettoBeløp").ToDecimal(AmountFormat),
					Amount = invoiceElem.GetElementValue("FakturaBeløp").GetValueOrDefault(invoiceElem.GetElementValue("BruttoBeløp")).ToDecimal(AmountFormat),
					Lines = customer.Descendants("Ordre").SelectMany(o => o.Descendants("FakturaLinje")).Select(line =>
					{
						// The line VAT rate is an integer percent. For example, Beløp 200 with
						// MvaSats 25 gives a rate of 0.25, VAT 50 and a total of 250.
						var amount = line.GetElementValue("Beløp").ToDecimal(AmountFormat);
						var mvaSats = line.GetElementValue("MvaSats").ToInt32() / 100M;
						var vatAmount = amount * mvaSats;
						var totalAmount = vatAmount + amount;

						return new InvoiceLine
						{
							ProductNumber = line.GetElementValue("ArtikkelNr"),
							Text = line.GetElementValue("ArtikkelNavn"),
							Quantity = line.GetElementValue("Antall").ToDecimal(CultureInfo.InvariantCulture),
							UnitCode = line.GetElementValue("Enhet"),
							NetAmount = amount,
							VatAmount = vatAmount,
							Amount = totalAmount
						};
					}).ToArray()
				};
			}
		}

		/// <summary>
		/// Invoice and due dates must match dd.MM.yyyy exactly, or ParseExact throws.
		/// </summary>
		private static DateTime ParseDate(string date)
		{
			return DateTime.ParseExact(date, "dd.MM.yyyy", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Because Read is lazy, a change to this field after Read is called but before enumeration
		/// still affects the parsing of header totals and line amounts.
		/// </summary>
		public CultureInfo AmountFormat = CultureInfo.InvariantCulture;
	}
}
