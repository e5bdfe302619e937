/*
 * Reads an invoice XML export and produces one sales-invoice voucher per invoice. Read
 * deserializes the full document and passes each invoice group to ToVouchers. ToVouchers parses
 * the group dates and calls ProcessOrder for every invoice. ProcessOrder builds the voucher, using
 * ToDebtor for the customer and ToInvoiceLines for the fillings. The country code comes from the
 * reader's DefaultCountryCode, not from the file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.TapNet
{
	[DisplayName("TapNet Orders XML")]
	[FileFormatType(FileFormatType.Xml)]
	public class TapNetOrderXmlFileReader : IInvoiceFileReader
	{
		private readonly Encoding _encoding;

		/// <summary>
		/// This value must be set before Read is called, otherwise every debtor address gets a null
		/// country code.
		/// </summary>
		public string DefaultCountryCode { get; set; }

		public TapNetOrderXmlFileReader([MaybeNull] Encoding encoding)
		{
			// A null encoding falls back to UTF-8.
			_encoding = encoding ?? Encoding.UTF8;
		}

		public IEnumerable<IVoucher> Read([NotNull] Stream stream)
		{
			if (stream == null) throw new ArgumentNullException(nameof(stream));

			// Passing false turns off byte-order-mark detection, so the configured encoding is
			// always used; disposing the StreamReader also closes the stream.
			using (StreamReader streamReader = new StreamReader(stream, _encoding, false))
			{
				XmlSerializer serializer = new XmlSerializer(typeof(TapNetInvoiceGroups));

				using (StringReader reader = new StringReader(streamReader.ReadToEnd()))
				{
					TapNetInvoiceGroups result = serializer.Deserialize(reader) as TapNetInvoiceGroups;
					// The as cast yields null when the root does not deserialize to
					// TapNetInvoiceGroups, and that case becomes a general exception.
					if (result == null)
						throw new Exception("Could not read file");

					// ToVouchers is lazy, so ToList forces every group to be converted before the
					// readers are disposed, and any parse error surfaces inside Read.
					return result.InvoiceGroup.SelectMany(ToVouchers).ToList();
				}
			}
		}

		/// <summary>
		/// This is an iterator, so the null check and the date parsing run only when enumeration
		/// starts, not when the method is called.
		/// </summary>
		public IEnumerable<IVoucher> ToVouchers([NotNull] TapNetInvoiceGroup invoiceGroup)
		{
			if (invoiceGroup == null) throw new ArgumentNullException(nameof(invoiceGroup));

			string sourceEntryId = $"InvoiceGroupID={invoiceGroup.InvoiceGroupID}";
			DateTimeOffset batchDate = invoiceGroup.CreatedDate.ParseDateTimeOffset(CultureInfo.InvariantCulture);
			DateTimeOffset toDate = invoiceGroup.ToDate.ParseDateTimeOffset(CultureInfo.InvariantCulture);

			foreach (var invoice in invoiceGroup.Invoices.Invoice)
			{
				yield return ProcessOrder(invoice, batchDate, toDate, sourceEntryId);
			}
		}

		private IVoucher ProcessOrder([NotNull] TapNetInvoice invoice, DateTimeOffset invoiceDate, DateTimeOffset toDate, string sourceEntryId)
		{
			if (invoice == null) throw new ArgumentNullException(nameof(invoice));

			// If RoundAmount turned 1234.56 into 1235.00, the rounding would be 0.44, and Amount
			// would hold the rounded total.
			var amount = invoice.AmountInclVat.RoundAmount();
			var rounding = amount - invoice.AmountInclVat;

			var voucher = new Voucher
			{
				NumberFormatted = invoice.InvoiceID,
				VoucherType = VoucherType.SalesInvoice,
				Date = invoiceDate.LocalDateTime,
				Debtor = ToDebtor(invoice.Customer),
				SourceEntryId = sourceEntryId,
				Text = $"Til og med: {toDate.LocalDateTime:dd.MM.yyyy HH:mm}{Environment.NewLine}Totalt antall liter: {invoice.Volume:0,00}{Environment.NewLine}Antall transaksjoner: {invoice.Transactions}",
				Lines = ToInvoiceLines(invoice.Fillings)?.ToArray(),
				NetAmount = invoice.AmountExclVat,
				VatAmount = invoice.AmountInclVat - invoice.AmountExclVat,
				Rounding = rounding,
				Amount = amount
			};

			return voucher;
		}

		[return:MaybeNull] 
		private static IReadOnlyCollection<InvoiceLine> ToInvoiceLines([NotNull] TapNetFillings fillings)
		{
			if (fillings == null) throw new ArgumentNullException(nameof(fillings));
			// Returns null, not an empty list, for a missing or empty filling list.
			if (fillings.Filling.IsNullOrEmpty()) return null;

			List<InvoiceLine> lines = new List<InvoiceLine>();
			// The group key is an anonymous type, so it compares by value, and GroupBy keeps
			// first-appearance order. Fillings A(card1), B(card2), C(card1) produce a card1
			// header, A, C, then a card2 header, B.
			var carts = fillings.Filling
				.GroupBy(f => new {f.Card?.DisplayText, f.Card?.Description});

			foreach (var cart in carts)
			{
				// The header line has quantity zero and carries only the card text joined with " -
				// ".
				lines.Add(new InvoiceLine
				{
					Quantity = 0,
					Text = cart.Key.DisplayText.Append(cart.Key.Description, " - ")
				});

				lines.AddRange(cart.Select(ToInvoiceLine));
			}

			return lines;
		}

		[return:NotNull]
		private static InvoiceLine ToInvoiceLine([NotNull] TapNetFilling filling)
		{
			if (filling == null) throw new ArgumentNullException(nameof(filling));

			InvoiceLine line = new InvoiceLine
			{
				ProductNumber = filling.Product.ID,
				Text = "Terminal: " + filling.Location.Terminal.Name + " Rabatt: " + filling.Transaction.DiscountInclVat.ToAmountString(),
				SourceEntryId = filling.ID,
				Date = filling.StartTime.ParseDate(CultureInfo.InvariantCulture),
				EndDate = filling.FillTime.ParseDate(CultureInfo.InvariantCulture),
				Quantity = filling.Transaction.Volume,
				UnitCode = "l",
				NetUnitPrice = filling.Transaction.PriceExclVat + filling.Transaction.DiscountExclVat,
				NetAmount = filling.Transaction.AmountExclVat,
				VatAmount = filling.Transaction.AmountInclVat - filling.Transaction.AmountExclVat,
				Amount = filling.Transaction.AmountInclVat,
				VatPercentage = filling.Transaction.VatPercentage,
				DepartmentCode = filling.Location.Station.ID,
				Department = filling.Location.Station.Name,
				DefaultUnitPrice = filling.Transaction.PumpPrice,
				InvoiceLineType = InvoiceLineType.Standard
			}.AddToProperties("Line.ProductName", filling.Product.Name);

			// This must run after the initializer, because GetDiscountPercentage reads the line
			// fields that were just set.
			line.DiscountPercentage = line.GetDiscountPercentage();

			return line;
		}

		private Debtor ToDebtor([NotNull] TapNetCustomer customer)
		{
			if (customer == null) throw new ArgumentNullException(nameof(customer));

			return new Debtor
			{
				Number = customer.Number,
				Name = customer.Name,
				CustomerGroup = customer.GroupName,
				Address = new Address
				{
					Address1 = customer.Address,
					Address2 = customer.CoAddress,
					ZipCode = customer.PostalCode,
					City = customer.City,
					CountryCode = DefaultCountryCode
				},
				Email = customer.Email
			}.AddToProperties("Debtor.SourceEntryId", customer.ID);
		}
	}
}
