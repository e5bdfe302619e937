/*
 * Writes vouchers to a fixed-width Svea Finans file. It first drops cash invoices and unmonitored
 * vouchers or debtors, then sorts the rest by formatted number in descending order. It emits one
 * start record, then for each voucher an invoice record plus optional text and product line
 * records, and finally a stop record with the voucher count and sum. Every record is written as
 * one line in code page 1252. The configuration properties must be set before Write is called, and
 * CreditorNumber must be non-zero.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.FileFormats.VoucherValidation;
using Galsarix.Ics.Library;
using Galsarix.Ics.Library.Translation;

namespace Galsarix.Ics.FileFormats.SveaFinans
{
	public class SveaFinansFileWriter : IVoucherFileWriter
	{
		private readonly ICurrencyRateProvider _currencyRateProvider;
		/// <summary>
		/// Compares the formatted voucher numbers for the descending sort in Write.
		/// </summary>
		private readonly IComparer<string> _comparer = new NumberSortComparer();
		
		public SveaFinansFileWriter(ICurrencyRateProvider currencyRateProvider)
		{
			_currencyRateProvider	= currencyRateProvider;
		}
		
		public int				CreditorNumber					{ get; set; }
		public bool				SetDistributionCode				{ get; set; }
		public bool				DisableEhfDistribution			{ get; set; }
		public bool				DoNotWriteInvoiceLines			{ get; set; }
		public string			CreditorCountryCode				{ get; set; }
		
		public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
		{
			if (CreditorNumber == 0)
				throw new Exception("CreditorNumber must be specified");
			if (_currencyRateProvider == null)
				throw new Exception("Currency rates are required");
			
			// Null flags count as false, so only an explicit true excludes a voucher. The result
			// is materialised because it is enumerated for the records and again for the stop
			// record's count and sum.
			ICollection<IVoucher> allVouchers = vouchers.Where(i => !i.CashInvoice.GetValueOrDefault() && !i.NoMonitoring.GetValueOrDefault() && !i.Debtor.NoMonitoring.GetValueOrDefault()).OrderByDescending(v => v.NumberFormatted, _comparer).ToCollection();
			
			var records = new List<SveaFileRecord>
			{
				new SveaStartRecord(CreditorNumber)
				{
					Today			= DateTime.Today
				}
			};
			
			foreach (IVoucher voucher in allVouchers)
			{
				// Any failure for a voucher is rethrown with that voucher in the message, which
				// stops the whole file.
				try
				{
					IDebtor debtor = voucher.Debtor;
					if (debtor.Address == null)
						throw new Exception("Address must be specified on debtor");
					
					IAddress address = debtor.Address;
					
					if (!voucher.VatAmount.HasValue)
						throw new Exception("VatAmount must be specified");
					
					if (!voucher.VoucherType.IsInvoiceOrUnspecified())
						throw new Exception("Only invoices and credit notes are supported");
					
					int zip = 0;
					string ifNoTextNotNull = null;
					string localPlace = null;
					string localZip = null;
					
					string invoiceZipName;
					
					string shortZipCode = address.ZipCode?.Trim();
					// The local branch applies when the country code passes IsNullOrDefault
					// against CreditorCountryCode and the trimmed zip has at most five numeric
					// characters; a null zip is tested as "0". For example, zip "0150" gives
					// ZipCode 150 and InvoiceZipCode "0150". Otherwise ZipCode stays 0 and City
					// stays null, and "123 45" with "Stockholm" becomes "123 45 Stockholm" in both
					// ForeignZipCity and InvoiceCity.
					if (address.CountryCode.IsNullOrDefault(CreditorCountryCode, StringComparison.InvariantCultureIgnoreCase) && (shortZipCode?.Length ?? 0) <= 5 && shortZipCode.GetValueOrDefault("0").IsNumber())
					{
						zip				= shortZipCode.ToInt32Nullable().GetValueOrDefault();
						ifNoTextNotNull	= address.City;
						
						localZip		= shortZipCode;
						localPlace		= address.City;
						
						invoiceZipName	= address.City;
					}
					else
					{
						invoiceZipName	= localPlace = address.ZipCode + " " + address.City;
					}
					
					// The currency defaults to NOK and its rate to NOK is looked up for the
					// invoice date. DueDate falls back to the invoice date, and a negative Amount
					// marks the record as a credit note.
					records.Add(new SveaInvoiceRecord(CreditorNumber)
					{
						InvoiceNumber			= voucher.NumberFormatted.ToInt64(),
						CustomerNumber			= debtor.Number.ToInt64(),
						Object					= null,
						Name					= debtor.Name,
						CareOfAttention			= null,
						Address					= address.Address1.Append(address.Address2, ", "),
						ZipCode					= zip,
						City					= ifNoTextNotNull,
						OrganisationNumber		= debtor.OrganisationNumber?.Replace(" ", "").IfNoLongerThan(9).IfNumber().ToInt32NullableSafe(),
						PhoneNumber				= debtor.CellPhone.GetValueOrDefault(debtor.Phone),
						CountryCode				= voucher.Debtor.Address.CountryCode,
						InvoiceDate				= voucher.Date,
						DueDate					= voucher.DateDue ?? voucher.Date,
						CreditorReference		= voucher.Properties.TryGet("OurReference"),
						DebtorReference			= voucher.DebtorReference,
						DebtorOrderNumber		= voucher.OrderNumber,
						Amount					= voucher.Amount,
						VatAmount				= voucher.VatAmount.Value,
						Currency				= voucher.Currency.GetValueOrDefault("NOK"),
						CurrencyRate			= _currencyRateProvider.GetCurrencyRate(voucher.Date, voucher.Currency.GetValueOrDefault("NOK"), "NOK"),
						ForeignZipCity			= localPlace,
						CustomerGroup			= voucher.Debtor.CustomerGroup.ToInt32NullableSafe(),
						SalesPerson				= voucher.SalesPerson.ToInt32NullableSafe(),
						Email					= debtor.Email,
						DistributionCode		= GetDistributionCode(voucher),
						OrganisationNumberAlpha	= debtor.OrganisationNumber,
						LanguageCode			= voucher.LanguageCode.GetValueOrDefault("NO"),
						Kid						= voucher.Kid.ToInt64Nullable(),
						InvoiceType				= voucher.Amount < 0 ? SveaInvoiceType.CreditNote : SveaInvoiceType.Invoice,
						ClaimCode				= null,
						PurchaseStatus			= null,
						VatNumber				= null,
						BirthDate				= null,
						InvoiceName				= debtor.Name,
						InvoiceCareOfAttention	= null,
						InvoiceAddress1			= voucher.Debtor.Address.Address1,
						InvoiceAddress2			= voucher.Debtor.Address.Address2,
						InvoiceZipCode			= localZip,
						InvoiceCity				= invoiceZipName,
					});
					
					// Header text lines are also written only when Lines is non-null and line
					// output is enabled.
					if (!DoNotWriteInvoiceLines && voucher.Lines != null)
					{
						bool anyLines = false;
						
						if (!string.IsNullOrEmpty(voucher.ProjectCode) || !string.IsNullOrEmpty(voucher.ProjectName))
						{
							anyLines = true;
							records.Add(new SveaTextLineRecord(CreditorNumber)
							{
								InvoiceNumber	= voucher.NumberFormatted.ToInt64(),
								RowNumber		= null,
								CustomerNumber	= debtor.Number.ToInt64(),
								Text			= (string.IsNullOrEmpty(voucher.ProjectName) ? Translations.ProjectCode + ": " + voucher.ProjectCode : Translations.Project + " " + (voucher.ProjectCode + " " + voucher.ProjectName).Trim()),
							});
						}
						
						// The debtor's own reference gets a text line only when it differs from
						// the voucher's reference, which already fills the invoice record.
						if (!debtor.DebtorReference.IsNullOrEmpty() && !debtor.DebtorReference.EqualText(voucher.DebtorReference))
						{
							anyLines = true;
							records.Add(new SveaTextLineRecord(CreditorNumber)
							{
								InvoiceNumber	= voucher.NumberFormatted.ToInt64(),
								RowNumber		= null,
								CustomerNumber	= debtor.Number.ToInt64(),
								Text			= Translations.CustomerReference + ": " + voucher.Debtor.DebtorReference,
							});
						}
						
						// Voucher text that repeats the first line's text or the project name is
						// skipped to avoid printing it twice. Otherwise it is split into chunks of
						// at most 69 characters, one text record each.
						if (!string.IsNullOrEmpty(voucher.Text) && !voucher.Text.EqualText(voucher.Lines?.FirstOrDefault()?.Text) && !voucher.Text.EqualText(voucher.ProjectName))
						{
							anyLines = true;
							
							foreach (string line in voucher.Text.Trim().SplitToLines(69))
							{
								records.Add(new SveaTextLineRecord(CreditorNumber)
								{
									InvoiceNumber	= voucher.NumberFormatted.ToInt64(),
									RowNumber		= null,
									CustomerNumber	= debtor.Number.ToInt64(),
									Text			= line,
								});
							}
						}
						
						// A text record with no Text is added only after at least one header line,
						// separating the header from the invoice lines.
						if (anyLines)
							records.Add(new SveaTextLineRecord(CreditorNumber)
							{
								InvoiceNumber	= voucher.NumberFormatted.ToInt64(),
								RowNumber		= null,
								CustomerNumber	= debtor.Number.ToInt64(),
							});
						
						// A line counts as a product line if any of its quantity, net amount, VAT
						// amount or amount is non-zero. A pure text line equal to the project name
						// is dropped because the project header already shows it.
						foreach (var lineWithFlag in voucher.Lines.Select(l => new { Line = l, IsProductLine = l.Quantity.GetValueOrDefault() != 0 || l.NetAmount.GetValueOrDefault() != 0 || l.VatAmount.GetValueOrDefault() != 0 || l.Amount.GetValueOrDefault() != 0 }).Where(l => l.IsProductLine || !l.Line.Text.EqualText(voucher.ProjectName)))
						{
							IInvoiceLine line = lineWithFlag.Line;
							
							// Product text is cut at 40 characters and plain text at 69. Only the
							// first chunk of a product line becomes a product record; the rest of
							// its chunks become text records.
							foreach (var textPart in line.Text.GetValueOrDefault(string.Empty).SplitToLines(lineWithFlag.IsProductLine ? 40 : 69).Select((t, i) => new { TextPart = t, Index = i }))
							{
								if (textPart.Index == 0 && lineWithFlag.IsProductLine)
								{
									// A missing net amount or VAT amount is allowed only when the
									// line's Amount is zero, in which case it counts as 0.
									decimal netAmount			= line.NetAmount ?? (line.Amount.GetValueOrDefault() != 0 ? throw new Exception("NetAmount must be specified on lines") : 0);
									decimal vatAmount			= line.VatAmount ?? (line.Amount.GetValueOrDefault() != 0 ? throw new Exception("VatAmount must be specified on lines") : 0);
									
									// A missing quantity becomes 1, or -1 when Amount is negative.
									decimal quantity			= line.Quantity.GetValueOrDefault(line.Amount.GetValueOrDefault() < 0 ? -1 : 1);
									decimal discountPercentage	= line.DiscountPercentage.GetValueOrDefault();
									
									decimal netUnitPrice;
									// A 100% discount is written as a zero unit price with a zero
									// discount, so GetNetUnitPrice is never called with 100.
									if (discountPercentage == 100)
									{
										discountPercentage	= 0;
										netUnitPrice		= 0;
									}
									else
										netUnitPrice		= line.NetUnitPrice.GetNetUnitPrice(line.Amount, netAmount, quantity, discountPercentage);
									
									// A negative unit price is flipped and the sign moved onto the
									// quantity. For example, price -50 with quantity 2 becomes 50
									// with quantity -2.
									if (netUnitPrice < 0)
									{
										netUnitPrice = netUnitPrice * -1;
										quantity = quantity * -1;
									}
									
									// Convert.ToInt32 rounds the discount to the nearest integer,
									// with halves going to the even number, so 12.5 becomes 12.
									records.Add(new SveaProductLineRecord(CreditorNumber)
									{
										InvoiceNumber			= voucher.NumberFormatted.ToInt64(),
										RowNumber				= null,
										CustomerNumber			= debtor.Number.ToInt64(),
										ProductNumber			= line.ProductNumber.ToInt64NullableSafe(),
										Quantity				= quantity,
										Text					= textPart.TextPart,
										NetUnitPrice			= netUnitPrice,
										DiscountPercentage		= Convert.ToInt32(discountPercentage),
										NetAmount				= netAmount,
										VatPercentage			= line.VatAmount.GetVatPercentage(netAmount),
										VatAmount				= vatAmount,
										UnitCode				= line.UnitCode,
									});
								}
								else
								{
									records.Add(new SveaTextLineRecord(CreditorNumber)
									{
										InvoiceNumber	= voucher.NumberFormatted.ToInt64(),
										RowNumber		= null,
										CustomerNumber	= debtor.Number.ToInt64(),
										Text			= textPart.TextPart,
									});
								}
							}
						}
					}
				}
				catch (Exception ex)
				{
					throw new Exception("Failed to write " + voucher, ex);
				}
			}
			
			// The count and sum come from the filtered vouchers, including credit notes.
			records.Add(new SveaStopRecord(CreditorNumber)
			{
				Today		= DateTime.Today,
				InvoiceCount= allVouchers.Count,
				InvoiceSum	= allVouchers.GetAmount()
			});
			
			// Disposing the StreamWriter also closes the caller's stream.
			using (var sw = new StreamWriter(stream, Encoding.GetEncoding(1252)))
			{
				foreach (var record in records)
					sw.WriteLine(record);
			}
		}
		
		/// <summary>
		/// The first rule that matches decides the code. It returns null when SetDistributionCode
		/// is off, otherwise the voucher's "SveaFinans.DistributionCode" property parsed with the
		/// invariant culture. Without that property it returns 4 for a valid EHF receiver unless
		/// EHF is disabled, then 2 if the debtor's email holds at least one parseable address, and
		/// 1 otherwise.
		/// </summary>
		public int? GetDistributionCode(IVoucher voucher)
		{
			if (voucher == null)
				throw new ArgumentNullException("voucher");
			
			if (!SetDistributionCode)
				return null;
			
			if (voucher.Properties.ContainsKey("SveaFinans.DistributionCode"))
				return voucher.Properties["SveaFinans.DistributionCode"].ToInt32Nullable(CultureInfo.InvariantCulture);
			
			if (!DisableEhfDistribution && Validation.IsValidEhfReceiver(voucher.Debtor))
				return 4;
			
			return EmailAddress.TryParseMultiple(voucher.Debtor?.Email).Any() ? 2 : 1;
		}
	}
}
