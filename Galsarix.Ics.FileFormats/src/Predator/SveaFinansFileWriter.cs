/*
 * Writes monitored, non-cash vouchers to a Svea Finans file. The file holds one start record, then
 * for each voucher an invoice record followed by one line record per voucher line, then a stop
 * record with the count and total. All records are built in memory and written only after every
 * voucher passes validation, so a failing voucher leaves the stream untouched. CreditorNumber must
 * be set before Write, and SetDistributionCode decides whether invoice records carry a
 * distribution code.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats.SveaFinans;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Predator
{
	public class SveaFinansFileWriter : IVoucherFileWriter
	{
		private readonly ICurrencyRateProvider _currencyRateProvider;
		private readonly IComparer<string> _comparer = new NumberSortComparer();

		public SveaFinansFileWriter(ICurrencyRateProvider currencyRateProvider)
		{
			if (currencyRateProvider == null)
				throw new ArgumentNullException("currencyRateProvider");

			_currencyRateProvider = currencyRateProvider;
		}

		public int CreditorNumber { get; set; }

		public bool SetDistributionCode { get; set; }

		public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
		{
			if (CreditorNumber == 0)
			{
				throw new Exception("CreditorNumber must be specified");
			}

			// Cash invoices are dropped, as are vouchers with monitoring turned off on the voucher
			// or its debtor; a null flag counts as false. The remaining vouchers are ordered by
			// formatted number, descending, using NumberSortComparer. They are materialized once
			// so that the stop record's count and sum match the invoices written.
			var vchrs = vouchers.Where(i => !i.CashInvoice.GetValueOrDefault() && !i.NoMonitoring.GetValueOrDefault() && !i.Debtor.NoMonitoring.GetValueOrDefault()).OrderByDescending(v => v.NumberFormatted, _comparer).ToCollection();

			var records = new List<SveaFileRecord>
			              	{
			              		new SveaStartRecord(CreditorNumber)
			              			{
			              				Today = DateTime.Today
			              			},
			              	};

			foreach (var voucher in vchrs)
			{
				try
				{
					// Each check throws inside the try, so the error is rewrapped below with the
					// voucher attached.
					if (voucher.Debtor.Address == null)
						throw new Exception("Address must be specified on debtor");

					if (!voucher.VatAmount.HasValue)
						throw new Exception("VatAmount must be specified");

					if (!voucher.VoucherType.IsInvoiceOrUnspecified())
						throw new Exception("Only invoices and credit notes are supported");


					// A negative amount marks the record as a credit note. A missing due date
					// falls back to the invoice date. The currency rate is requested against NOK
					// on the voucher date, for the same currency value written to the record.
					records.Add(new SveaInvoiceRecord(CreditorNumber)
					            	{
					            		InvoiceNumber = voucher.NumberFormatted.ToInt64(),
					            		CustomerNumber = voucher.Debtor.Number.ToInt64(),
					            		Object = null,
					            		Name = voucher.Debtor.Name,
					            		CareOfAttention = null,
					            		Address = voucher.Debtor.Address.Address1.Append(voucher.Debtor.Address.Address2, ", "),
					            		ZipCode = voucher.Debtor.Address.ZipCode.ToInt32Nullable().GetValueOrDefault(),
					            		City = voucher.Debtor.Address.City,
					            		OrganisationNumber = null,
					            		PhoneNumber = voucher.Debtor.CellPhone.GetValueOrDefault(voucher.Debtor.Phone),
					            		CountryCode = voucher.Debtor.Address.CountryCode,
					            		InvoiceDate = voucher.Date,
					            		DueDate = voucher.DateDue.GetValueOrDefault(voucher.Date),
					            		CreditorReference = null,
					            		DebtorReference = voucher.DebtorReference,
					            		DebtorOrderNumber = null,
					            		Amount = voucher.Amount,
					            		VatAmount = voucher.VatAmount.Value,
					            		Currency = voucher.Currency.GetValueOrDefault("NOK"),
					            		CurrencyRate = _currencyRateProvider.GetCurrencyRate(voucher.Date, "NOK", voucher.Currency.GetValueOrDefault("NOK")),
					            		ForeignAddress = null,
					            		CustomerGroup = voucher.Debtor.CustomerGroup.ToInt32Nullable(),
					            		SalesPerson = voucher.SalesPerson.ToInt32NullableSafe(),
					            		Email = voucher.Debtor.Email,
					            		DistributionCode = GetDistributionCode(voucher),
					            		OrganisationNumberAlpha = voucher.Debtor.OrganisationNumber,
					            		LanguageCode = voucher.LanguageCode.GetValueOrDefault("NO"),
					            		Kid = voucher.Kid.ToInt64Nullable(false),
					            		InvoiceType = (voucher.Amount < 0) ? SveaInvoiceType.CreditNote : SveaInvoiceType.Invoice
					            	});

					// A voucher with null Lines still gets its invoice record, just no line
					// records.
					if (voucher.Lines != null)
					{
						foreach (var line in voucher.Lines)
						{
							// Both line amounts are required. Quantity defaults to 1, and the
							// discount percentage defaults to 0 and is rounded to an integer by
							// Convert.ToInt32, which rounds halves to even, so 12.5 becomes 12 and
							// 13.5 becomes 14.
							if (!line.NetAmount.HasValue)
								throw new Exception("NetAmount must be specified on lines");

							if (!line.VatAmount.HasValue)
								throw new Exception("VatAmount must be specified on lines");

							records.Add(new SveaInvoiceLineRecord(CreditorNumber)
							            	{
							            		InvoiceNumber = voucher.NumberFormatted.ToInt64(),
							            		RowNumber = null,
							            		CustomerNumber = voucher.Debtor.Number.ToInt64(),
							            		RowType = SveaInvoiceLineType.Article,
							            		ProductNumber = line.ProductNumber.ToInt64NullableSafe(),
							            		Quantity = line.Quantity.GetValueOrDefault(1),
							            		Text = line.Text,
							            		NetUnitPrice = line.GetNetUnitPrice(),
							            		DiscountPercentage = Convert.ToInt32(line.DiscountPercentage.GetValueOrDefault()),
							            		NetAmount = line.NetAmount.Value,
							            		VatPercentage = line.GetVatPercentage(),
							            		VatAmount = line.VatAmount.Value,
							            		UnitCode = line.UnitCode
							            	});
						}
					}
				}
				catch (Exception ex)
				{
					// Wraps any failure with the voucher's text form, so the message shows which
					// voucher broke; the original error stays as the inner exception.
					throw new Exception("Failed to write " + voucher, ex);
				}
			}

			// The count and sum come from the filtered collection, so they cover exactly the
			// invoices written above.
			records.Add(new SveaStopRecord(CreditorNumber)
			            	{
			            		Today = DateTime.Today,
			            		InvoiceCount = vchrs.Count,
			            		InvoiceSum = vchrs.GetAmount(),
			            	});

			// Writes with code page 1252. Disposing the StreamWriter also closes the caller's
			// stream.
			using (var writer = new StreamWriter(stream, Encoding.GetEncoding(1252)))
			{
				foreach (var record in records)
				{
					writer.WriteLine(record);
				}
			}
		}

		/// <summary>
		/// Returns null when SetDistributionCode is off. Otherwise it returns 2 if the debtor's
		/// email yields at least one parsed address, and 1 if it does not.
		/// </summary>
		public int? GetDistributionCode(IVoucher voucher)
		{
			if (voucher == null)
				throw new ArgumentNullException("voucher");

			if (!SetDistributionCode)
				return null;

			string email = voucher.Debtor?.Email;
			
			var emailIsValid = EmailAddress.TryParseMultiple(email).Any();

			return emailIsValid ? 2 : 1;
		}

		private string GenerateStandardKid(IVoucher voucher)
		{
			return Kid.GenerateStandardKid(this.CreditorNumber.ToString().PadLeft(5, '0') + "{I:10}7{M10}", null, voucher.NumberFormatted, null, false);
		}
	}
}
