/*
 * Reads an Infor M3 MBM XML envelope from a stream and turns each EconomyTransDistr row into a
 * Voucher with a Debtor whose address is parsed by the injected AddressExtractor. The voucher type
 * comes from the first character of the transaction code, combined with the sign of the amount.
 * Payment-type rows then take the payment date, and all other rows take invoice dates and a
 * fallback debtor number. A row without a numeric ZIP code becomes a cash invoice. Only vouchers
 * whose invoice number yields a number above zero and whose type passes IsInvoiceOrUnspecified are
 * returned. The rest are built and then discarded.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using Galsarix.Ics.FileFormats.InforM3.SpecializedExportFormat;
using Galsarix.Ics.Library;
using Newtonsoft.Json;

namespace Galsarix.Ics.FileFormats.InforM3.MNS206MI
{
	[FileFormatType(FileFormatType.Xml)]
	[DisplayName("Infor M3 MNS206 Økotranser")]
	public class InforM3_MNS206_MBM_FileReader : IInvoiceFileReader
	{
		/// <summary>
		/// One extractor serves every row, and its DefaultCountryCode is overwritten per row, so it
		/// carries state between rows.
		/// </summary>
		private readonly AddressExtractor _addressExtractor;

		public InforM3_MNS206_MBM_FileReader(
			[NotNull] AddressExtractor addressExtractor)
		{
			_addressExtractor = addressExtractor ?? throw new ArgumentNullException(nameof(addressExtractor));
		}

		/// <summary>
		/// The whole envelope is deserialized at once. An unsupported transaction code or a payment
		/// without a payment date throws out of the loop, so no partial list is returned.
		/// </summary>
		public IEnumerable<IVoucher> Read(Stream stream)
		{
			IEnumerable<IVoucher> OKVouchers;
			IEnumerable<InforM3_MBM_EconomyTransDistr> rows;
			var serializer = new System.Xml.Serialization.XmlSerializer(typeof(InforM3_MBM_Envelope));
			using (System.Xml.XmlReader reader = System.Xml.XmlReader.Create(stream))
			{
				var envelope = (InforM3_MBM_Envelope)serializer.Deserialize(reader);
				rows = envelope.Body.EconomyTransDistr_Out.EconomyTransDistr;
				// Declared as IEnumerable, so Add needs a cast back to List.
				OKVouchers = new List<IVoucher>();
				foreach (var row in rows)
				{
					string invoiceNumber = row.InvoiceNumber;
					string payerNumber = row.PayerNumber;
					// A negative amount turns code '1' into CreditMemo and code '4' into
					// CreditMemoGoodwill. Codes '2' and '5' ignore the sign.
					bool isCreditMemoOrPaymentReversal = row.Amount < 0;
				
						// Set before Extract below, so this row's address lines are parsed with
						// this row's own country code.
						_addressExtractor.DefaultCountryCode = row.FromOrToCountryCode;
					// Example: TransactionCode "1" with Amount -100 gives CreditMemo. An empty
					// code makes FirstOrDefault return '\0', which hits the throwing default arm.
					var voucher = new Voucher
					{
			
						Debtor = new Debtor
						{
							Number = payerNumber.IsNumber() ? payerNumber.TrimStart('0') : payerNumber,
							Name = row.CustomerName,
							Address = _addressExtractor.Extract(row.CustomerAddress1.Append(row.CustomerAddress2).Append(row.CustomerAddress3).Append(row.CustomerAddress4)).AsAddress(),
							OrganisationNumber = row.CustomerOrganisationNumber
						},
						Currency = row.CurrencyCode,
						Amount = row.Amount,
						VatAmount = row.VatAmount,
						NetAmount = row.Amount-row.VatAmount,
						VoucherType = row.TransactionCode.FirstOrDefault() switch
						{
							'1' => isCreditMemoOrPaymentReversal ? VoucherType.CreditMemo : VoucherType.Invoice,
							'2' => VoucherType.PaymentReversal,
							'4' => isCreditMemoOrPaymentReversal ? VoucherType.CreditMemoGoodwill : VoucherType.Goodwill,
							'5' => VoucherType.EstatePayment,
							_ => throw new NotSupportedException($"TransactionCode (TRCD) had an unsupported value: {row.TransactionCode}. VoucherNumber: {row.VoucherNumber}")
						},
						DepartmentCode = row.Dimension2_Department,
						Text = row.VoucherText,
						ProjectCode = row.Dimension4_Project,
						Kid = row.Kid,
					};

					// Payments replace the debtor number with the untrimmed payer number and must
					// carry a PaymentDate.
					if (voucher.VoucherType is VoucherType.PaymentReversal or VoucherType.EstatePayment)
					{
						voucher.Debtor.Number = row.PayerNumber;
						voucher.Date = row.PaymentDate ?? throw new NullReferenceException($"PaymentDate must be set on payments. VoucherNumber: {row.VoucherNumber}");
					}
					else
					{
						// Takes the first of customer number, payer number or external customer
						// number for which IfNotNullOrWhiteSpace does not yield null.
						voucher.Debtor.Number = row.CustomerNumber.IfNotNullOrWhiteSpace() ?? row.PayerNumber.IfNotNullOrWhiteSpace() ?? row.ExternalCustomerNumber;
						// Falls back to the posting date when no invoice date is given.
						voucher.Date = row.InvoiceDate ?? row.Date;
						voucher.DateDue = row.InvoiceDueDate;
					}

					// Runs after both branches, so it overrides their debtor number. A missing
					// address, a null ZIP or a ZIP such as "N-0150" all lead here.
					if (voucher.Debtor.Address?.ZipCode?.IsNumber() != true)
					{
						voucher.Debtor.Number = "CASH";
						voucher.CashInvoice = true;
					}

					if (invoiceNumber.GetNumber() > 0 && voucher.VoucherType.IsInvoiceOrUnspecified())
					{
						// The voucher's formatted number becomes the raw invoice number string.
						voucher.NumberFormatted = invoiceNumber; // Use invoice number as document number
							voucher
							.AddToProperties("InforM3.BillingYear", row.Year)
							.AddToProperties("InforM3.TransactionNumber", row.TransactionCode)
							.AddToProperties("InforM3.PostingDate", row.Date)
							.AddToProperties("InforM3.InvoiceYear", row.InvoiceYear)
							.AddToProperties("InforM3.JournalNumber", row.JournalNumber)
							.AddToProperties("InforM3.JournalEntryNumber", row.JournalEntryNumber)
							.AddToProperties("InforM3.Division", row.Division)
							.AddToProperties("InforM3.PayerNumber", row.PayerNumber)
							.AddToProperties("InforM3.VoucherNumber", row.VoucherNumber)
							.AddToProperties("InforM3.CustomerNumber", row.CustomerNumber)
							.AddToProperties("InforM3.ExternalCustomerNumber", row.ExternalCustomerNumber)
							.AddToProperties("GeneralLedgerAccountNumber", row.Dimension1_Account);

						// Guess which phone is a cellphone and which number is a home phone
						bool isCellPhoneAtCustomerPhone = PhoneNumberHelper.IsCellPhoneNumber(row.CustomerPhone, row.FromOrToCountryCode);
						// Each number is checked against the row's country code.
						bool isCellPhoneAtCustomerPhone2 = PhoneNumberHelper.IsCellPhoneNumber(row.CustomerPhone2, row.FromOrToCountryCode);
						// When both numbers are cell phones, only the first is kept as CellPhone.
						// When neither is, only the first is kept as Phone.
						if (isCellPhoneAtCustomerPhone && !isCellPhoneAtCustomerPhone2)
						{
							voucher.Debtor.CellPhone = row.CustomerPhone;
							voucher.Debtor.Phone = row.CustomerPhone2;
						}
						else if (!isCellPhoneAtCustomerPhone && isCellPhoneAtCustomerPhone2)
						{
							voucher.Debtor.Phone = row.CustomerPhone;
							voucher.Debtor.CellPhone = row.CustomerPhone2;
						}
						else if (isCellPhoneAtCustomerPhone && isCellPhoneAtCustomerPhone2)
						{
							voucher.Debtor.CellPhone = row.CustomerPhone;
						}
						else
						{
							voucher.Debtor.Phone = row.CustomerPhone;
						}

						((List<IVoucher>)OKVouchers).Add(voucher);
					}
				}
			}
			// Empty when no row passes the invoice-number and type check.
			return OKVouchers;
		}
	}
}
