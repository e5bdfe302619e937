/*
 * Reads an XML file of invoice elements into vouchers. Read loads the whole document, skips
 * invoices without an invoice number and hands each remaining one to ReadInvoice. ReadInvoice
 * builds the debtor, totals, dates, attachments and lines, using GetInvoiceLines for material and
 * hours rows. Amounts go through ToDecimal or ToDecimalNullable, which accept both period and
 * comma decimal separators, and dates go through ParseDate. The injected AddressExtractor is the
 * only instance state, used to split the delivery address text.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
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
	/// Reads the exact invoice files that we receive from our agreement with Handyman for operating
	/// their accounting. The code in this file will only read these files. It will not be compatible with invoices from other customers,
	/// even if they say that the invoices come in the original/default format. It should also be noted that this code contains numerous
	/// hacks to work around things that's funny about Handyman's invoice file. We usually run a test with all their test data
	/// every time there's a change in this file so that we're sure that there are no regressions.
	/// </summary>
	[FileFormatType(FileFormatType.Xml)]
	public class HandymanXmlFileReader : IInvoiceFileReader
	{
		private readonly AddressExtractor _addressExtractor;
		private const string DateFormat = "yyyy-MM-dd";

		/// <summary>
		/// The extractor is required up front because every invoice read calls it for the delivery
		/// address.
		/// </summary>
		public HandymanXmlFileReader([NotNull] AddressExtractor addressExtractor)
		{
			_addressExtractor = addressExtractor ?? throw new ArgumentNullException(nameof(addressExtractor));
		}

		public IEnumerable<IVoucher> Read(Stream stream)
		{
			using var reader = XmlReader.Create(stream);
			var invoicesElement = XElement.Load(reader);
			// Enumeration is lazy, so the stream must stay open until all vouchers have been
			// consumed; each invoice is converted only when it is requested.
			foreach (var invoiceXml in invoicesElement.Elements("invoice"))
			{
				var invoiceInfoXml = invoiceXml.Element("invoiceinfo");

				var invoiceNumber = invoiceInfoXml.GetElementValue("invoiceno");
				if (!invoiceNumber.IsNotNullOrWhiteSpace())
					continue;

				Voucher voucher;
				// The conversion sits in its own try block because C# forbids yield return inside
				// a try that has a catch. Any failure is rethrown with the invoice number so the
				// failing invoice can be found.
				try
				{
					voucher = ReadInvoice(invoiceXml, invoiceInfoXml, invoiceNumber);
				}
				catch (Exception ex)
				{
					throw new Exception($"Failed to read invoice {invoiceNumber}", ex);
				}

				yield return voucher;
			}
		}

		private Voucher ReadInvoice(XContainer invoiceXml, XContainer invoiceInfoXml, string invoiceNumber)
		{
			var orderXml = invoiceXml.Element("order");
			var customerXml = invoiceXml.Element("customer");

			var invoiceDescription = invoiceInfoXml.GetElementValue("description") ?? String.Empty;
			// Free-text description lines come first, as zero-amount lines, then material lines,
			// then hours lines. A description line is dropped when its text is missing or already
			// appears inside the invoice description, so the same text is not repeated.
			var invoiceLines = (
					(invoiceXml.Element("description")?.Descendants("descriptionline") ?? Array.Empty<XElement>())
						.Select(descriptionLineXml => new InvoiceLine
						{
							Text = descriptionLineXml.GetElementValue("text"), 
							Amount = 0, 
							VatAmount = 0, 
							Quantity = 0, 
							NetAmount = 0,
							NetUnitPrice = 0, 
							DiscountPercentage = 0,
						})
						.Where(l => l.Text != null && !invoiceDescription.Contains(l.Text))
						.ToReadOnlyCollection()
					?? Array.Empty<InvoiceLine>()
				).Concat(
					GetInvoiceLines(
						Array.Empty<XElement>()
							.Concat(invoiceXml.Element("materiallist")?.Descendants("material") ?? Array.Empty<XElement>())
							.Concat(invoiceXml.Element("hourslist")?.Descendants("hours") ?? Array.Empty<XElement>())
					)
				).ToArray();

			// Documents are gathered under both lowercase and capitalised element names, lowercase
			// first. Documents without data are dropped, and the name is built with the invoice
			// number and pdf passed as defaults. The first remaining document becomes
			// PrintedInvoice and the rest become Attachments.
			var attachments = Array.Empty<XElement>()
				.Concat(invoiceXml.Element("documentlist")?.Descendants("document") ?? Array.Empty<XElement>())
				.Concat(invoiceXml.Element("documentlist")?.Descendants("Document") ?? Array.Empty<XElement>()) // Seems to be much used
				.Select(documentXml =>
				{
					var documentName = documentXml.GetElementValue("name").GetValueOrDefault(invoiceNumber) + "." + documentXml.GetElementValue("fileextension").GetValueOrDefault("pdf");
					try
					{
						var documentDataContent = documentXml.GetElementValue("documentdata") ?? documentXml.GetElementValue("DocumentData"); // Seems to be much used
						if (documentDataContent == null)
							return null;
						return new Attachment
						{
							Name = documentName,
							ContentType = MimeContentType.GetContentType(documentName),
							File = Convert.FromBase64String(documentDataContent)
						};
					}
					catch (Exception ex)
					{
						throw new Exception("Failed to read file " + documentName, ex);
					}
				}).Where(a => a != null).ToCollection();

			// The invoice amount is required, so ToDecimal throws when it is missing; VAT and
			// round-off are rounded to two decimals.
			var invoiceAmount = ToDecimal(invoiceInfoXml.GetElementValue("invoiceamount"));
			var vatAmount = Math.Round(ToDecimal(invoiceInfoXml.GetElementValue("vat")), 2, MidpointRounding.AwayFromZero);
			// The sign of round-off is flipped, and net is derived from it. For example,
			// invoiceamount 1250, vat 250 and roundoff 0.40 give Rounding -0.40 and NetAmount 1250
			// - 250 + 0.40 = 1000.40.
			var roundingAmount = Math.Round(-ToDecimal(invoiceInfoXml.GetElementValue("roundoff")), 2, MidpointRounding.AwayFromZero);

			return new Voucher
			{
				Debtor = new Debtor
				{
					OrganisationNumber = customerXml.GetElementValue("vatnumber"),
					Number = customerXml.GetElementValue("customerno"),
					Name = customerXml.GetElementValue("customername"),
					Address = new Address
					{
						Address1 = customerXml.GetElementValue("address1").Append(customerXml.GetElementValue("streetno"), " ", true),
						Address2 = customerXml.GetElementValue("address2"),
						ZipCode = customerXml.GetElementValue("zip"), 
						City = customerXml.GetElementValue("city"),
					},
					Phone = customerXml.GetElementValue("tel1").GetValueOrDefault(customerXml.GetElementValue("tel2")),
					Email = customerXml.GetElementValue("email")
				},
				DepartmentCode = orderXml.GetElementValue("departmentid"),
				DebtorReference = invoiceInfoXml.GetElementValue("yourref").GetValueOrDefault(orderXml.GetElementValue("customerreference")),
				NumberFormatted = invoiceNumber,
				Date = ParseDate(invoiceInfoXml.GetElementValue("invoicedate")),
				Text = invoiceDescription,
				DateDue = ParseDateNullable(invoiceInfoXml.GetElementValue("duedate")),
				Amount = invoiceAmount,
				VatAmount = vatAmount,
				NetAmount = invoiceAmount - vatAmount - roundingAmount,
				Rounding = roundingAmount,
				DeliveryDate = ParseDateNullable(invoiceInfoXml.GetElementValue("deliverydate")),
				Kid = invoiceInfoXml.GetElementValue("kid")?.Trim(),
				Lines = invoiceLines,
				PrintedInvoice = attachments?.Take(1).SingleOrDefault(),
				Attachments = attachments?.Skip(1).ToArray(),
				DeliveryAddress = _addressExtractor.Extract(invoiceInfoXml.GetElementValue("deliveryaddress"), false).AsAddress(),
				OrderNumber = orderXml.GetElementValue("backofficeno"),
			};
		}

		/// <summary>
		/// Each line's net amount is sumprice rounded to two decimals, or 0 when sumprice is
		/// missing. VAT stays nullable, so a line without vat gets a null Amount because decimal
		/// plus null is null.
		/// </summary>
		private static IEnumerable<InvoiceLine> GetInvoiceLines(IEnumerable<XElement> lineXmls)
		{
			var lines = new List<InvoiceLine>();
			foreach (var lineXml in lineXmls)
			{
				var vatAmount = ToDecimalNullable(lineXml.GetElementValue("vat"));
				var netAmount = Math.Round(ToDecimalNullable(lineXml.GetElementValue("sumprice")) ?? 0, 2, MidpointRounding.AwayFromZero);
				var amount = netAmount + vatAmount;

				lines.Add(new InvoiceLine
				{
					ProductNumber = lineXml.GetElementValue("itemno"),
					Text = lineXml.GetElementValue("description"),
					UnitCode = lineXml.GetElementValue("unit"),
					Quantity = ToDecimalNullable(lineXml.GetElementValue("quantity")),
					NetUnitPrice = ToDecimalNullable(lineXml.GetElementValue("price")),
					NetAmount = netAmount,
					VatAmount = vatAmount,
					Amount = amount
				});
			}
			return lines;
		}

		private static DateTime? ParseDateNullable(string dateString)
		{
			if (String.IsNullOrWhiteSpace(dateString))
				return null;
			return ParseDate(dateString);
		}

		/// <summary>
		/// Only the first ten characters, the yyyy-MM-dd part, are parsed, so any trailing time
		/// part is ignored. A string shorter than ten characters makes Substring throw.
		/// </summary>
		private static DateTime ParseDate(string dateString)
		{
			return dateString.Substring(0, 10).ParseDateExact(DateFormat);
		}

		private static decimal ToDecimal(string decimalString)
		{
			var value = ToDecimalNullable(decimalString);
			if (value == null)
				throw new Exception("The amount was null");
			return value.Value;
		}

		/// <summary>
		/// Missing or empty input gives null rather than an error, which is what lets line fields
		/// be optional.
		/// </summary>
		private static decimal? ToDecimalNullable(string decimalString)
		{
			if (decimalString.IsNullOrEmpty())
				return null;

			// We're a bit lenient so that culture Norwegian (Bokmal) is acceptable too.
			// The handyman data seems to have different formats, so we do it with this ugly hack.
			if (decimalString.Length >= 3)
			{
				// A value with a comma and no period, such as 12,50, has the comma turned into a
				// period and is parsed as 12.50 with the invariant culture.
				if (decimalString.Contains(',') && !decimalString.Contains('.'))
					decimalString = decimalString.Replace(",", ".");
				else
				{
					// This branch is reached with either no comma or a period present. Reversing
					// the string puts the third-from-last character at index 2, so in 1.234,50 a
					// comma followed by two digits selects nb-NO parsing. Strings shorter than
					// three characters skip all of this, so 5 is parsed with the invariant
					// culture.
					var s = string.Concat(decimalString.Reverse());
					if (s[2] == ',') // Test for nb-NO decimal separator
					{
						if (CultureInfo.GetCultures(CultureTypes.AllCultures).Any(c => c.Name.EqualText("nb-NO")))
							return decimalString.ToDecimal(new CultureInfo("nb-NO"));
						throw new Exception("The Norwegian culture is needed to parse the number, but does not seem to be available on the system.");
					}
				}
			}

			return decimalString.ToDecimal(CultureInfo.InvariantCulture);
		}
	}
}
