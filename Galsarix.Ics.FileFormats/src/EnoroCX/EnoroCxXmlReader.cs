/*
 * Turns an EnoroCX batch XML stream into vouchers, one per case. Read deserializes the whole
 * document into an EnoroCxCaseBatch. Each case is then mapped through ToVoucher, which builds the
 * debtor with ToDebtor and its address with ConvertAddress.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.EnoroCX
{
	[DisplayName("EnoroCX XML")]
	[FileFormatType(FileFormatType.Xml)]
	public class EnoroCxXmlReader : IInvoiceFileReader
	{
		[return: NotNull]
		public IEnumerable<IVoucher> Read(Stream stream)
		{
			if (stream == null) throw new ArgumentNullException(nameof(stream));

			using var reader = XmlReader.Create(stream, new XmlReaderSettings { ValidationType = ValidationType.None });
			try
			{
				var serializer = new XmlSerializer(typeof(EnoroCxCaseBatch));
				
				// The Select is lazy: cases are mapped only when the caller enumerates, after this
				// try block has returned. A case with no invoice, debtor or address therefore
				// fails outside the catch below. A null Cases array throws right here, inside the
				// try.
				return 
					serializer.Deserialize(reader) is EnoroCxCaseBatch caseBatch
					? caseBatch.Cases.Select(ToVoucher)
					: throw new Exception($"[Enoro CX SERIALIZER] Could not read file with contents: {reader}");
			}
			catch (Exception e)
			{
				// Every failure inside the try, including the non-batch branch above, is rethrown
				// as one generic exception with the original as inner.
				throw new Exception("[Enoro CX SERLIALIZER] Could not deserialize XML.", e);
			}
		}

		/// <summary>
		/// The sign of ClaimSum picks the type: 0 or 120.50 gives an invoice, -120.50 a credit
		/// note. Amounts are copied as they stand, never negated.
		/// </summary>
		private IVoucher ToVoucher(EnoroCxCase enoroCase) =>
			new Voucher
			{
				Debtor = ToDebtor(enoroCase.Debitor),
				Date = enoroCase.Invoice.InvoiceDate,
				DateDue = enoroCase.Invoice.PaymentDeadline,
				NumberFormatted = enoroCase.Invoice.InvoiceNumber,
				Amount = enoroCase.Invoice.ClaimSum,
				Remainder = enoroCase.Invoice.ClaimRestSum,
				Currency = enoroCase.Invoice.CurrencyCode,
				Kid = enoroCase.Invoice.Kid,
				VoucherType = enoroCase.Invoice.ClaimSum >= decimal.Zero ? VoucherType.Invoice : VoucherType.CreditNote
			};

		/// <summary>
		/// The IsCompany attribute is inverted into the Debtor.IsPrivatePerson property, so a
		/// missing attribute yields a private person.
		/// </summary>
		private Debtor ToDebtor(EnoroCxCasePart debitor) =>
			new Debtor
			{
				Address = ConvertAddress(debitor.Adress),
				Phone = debitor.PhoneNumber,
				Email = debitor.Email,
				Name = debitor.Name,
				Number = debitor.CustomerNumber,
				OrganisationNumber = debitor.OrganisationNumber
			}.AddToProperties("Debtor.IsPrivatePerson", !debitor.IsCompany);
		
		/// <summary>
		/// Only the country code is carried over, and PostalArea becomes the city.
		/// </summary>
		private Address ConvertAddress(EnoroCxAddress address) =>
			new Address
			{
				Address1 = address.Adress1,
				Address2 = address.Adress2,
				CountryCode = address.CountryCode,
				City = address.PostalArea,
				ZipCode = address.PostalCode
			};
	}
}
