/*
 * Turns vouchers into a fixed-width debt-collection export. Vouchers are filtered, sorted and
 * grouped by debtor. Each group yields one customer record, then one record per payment or
 * invoice, and, when enabled, invoice line records. All records are built in memory before
 * anything is written, so a failure leaves the stream without output. Errors are rethrown wrapped
 * with the debtor, voucher or line they occurred on. The settings are read while the query runs,
 * so they must be set before Write is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.SyteVo
{
	public class SyteVoInnfordringFileWriter : IVoucherFileWriter
	{
		/// <summary>
		/// Invoice lines are exported only when this is set and the voucher's remainder still
		/// equals its full amount.
		/// </summary>
		public bool IncludeInvoiceLines { get; set; }

		public bool IncludeCashInvoices { get; set; }

		public bool IncludeNoMonitoringInvoices { get; set; }

		/// <summary>
		/// The invoice record's claim reason is this text with [Department] replaced; when it is
		/// null, the invoice gets no claim reason.
		/// </summary>
		[Description("Norwegian: Kravgrunn\r\nMacros: [Department]")]
		public string DefaultClaimReasonText { get; set; }

		public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
		{
			var records = new List<SyteVoInnfordringFileRecord>();

			// The query is lazy, so the null-debtor check runs when the foreach below starts
			// enumerating. That is outside the per-debtor try, so this error reaches the caller
			// unwrapped.
			var debtorGroups = vouchers
				.Where(v =>
				{
					if (v.Debtor == null)
						throw new Exception("Debtor was not set on " + v);
					// Cash invoices are dropped unless IncludeCashInvoices is set. Vouchers
					// flagged no-monitoring, directly or through their debtor, are dropped unless
					// IncludeNoMonitoringInvoices is set. A null flag counts as false.
					return (IncludeCashInvoices || !v.CashInvoice.GetValueOrDefault())
						&& (IncludeNoMonitoringInvoices || !v.NoMonitoring.GetValueOrDefault() && !v.Debtor.NoMonitoring.GetValueOrDefault());
				})
				.OrderBy(v => v.GetNumberFormat())
				.ThenBy(v => v.Number)
				.GroupBy(v => v.Debtor, new DebtorEqualityComparer());

			foreach (var debtorGroup in debtorGroups)
			{
				try
				{
					var debtor = debtorGroup.Key;
					var zipCode = (debtor.Address.ZipCode ?? "").Trim();
					var city = debtor.Address.City;
					// A trimmed zip code longer than five characters is moved in front of the city
					// and the zip left null; zip "DK-1234" with city "Aarhus" becomes city
					// "DK-1234 Aarhus".
					if (zipCode.Length > 5)
					{
						city = zipCode + " " + city;
						zipCode = null;
					}

					records.Add(new SyteVoInnfordringCustomerRecord
					{
						CustomerNumber = debtor.Number,
						CustomerReference = null,
						BankAccountNumber = null,
						BirthDate = null,
						Name = debtor.Name,
						IsCompany = !debtor.IsPrivatePerson() ?? (debtor.Name != null && debtor.Name.EndsWith(" AS")),
						CoAddress = null,
						Address = debtor.Address.Address1.Append(debtor.Address.Address2, null, true),
						ZipCode = zipCode,
						City = city,
						Country = debtor.Address.Country,
						PrivatePhone = debtor.PrivatePhone,
						CellPhone = debtor.CellPhone,
						WorkPhone = debtor.Phone,
						Email = debtor.Email,
						OrganisationNumber = debtor.OrganisationNumber
					});

					// Records are appended in order, so the customer record always precedes its
					// vouchers in the output.
					foreach (var voucher in debtorGroup)
					{
						try
						{
							if (voucher.VoucherType == VoucherType.Payment)
							{
								records.Add(GetPaymentRecord(voucher));
							}
							else
							{
								records.Add(GetInvoiceRecord(voucher));
								// A partly paid invoice gets only its header record. The line
								// totals are validated before any line record is added.
								if (IncludeInvoiceLines && !voucher.Lines.IsNullOrEmpty() && voucher.GetRemainder() == voucher.Amount)
								{
									ValidateInvoiceLineAmounts(voucher);
									// AddRange enumerates the lazy SelectMany at once, so a line
									// failure surfaces here and is wrapped first with the line,
									// then with the voucher.
									records.AddRange(voucher.Lines.SelectMany(line =>
									{
										try
										{
											return GetInvoiceLineRecords(line);
										}
										catch (Exception ex)
										{
											throw new Exception("Failed to write line " + line, ex);
										}
									}));
								}
							}
						}
						catch (Exception ex)
						{
							throw new Exception("Failed to write " + voucher, ex);
						}
					}
				}
				catch (Exception ex)
				{
					throw new Exception("Failed to write records for debtor " + debtorGroup.Key, ex);
				}
			}

			// Output uses code page 1252; disposing the writer also closes the caller's stream.
			using (var writer = new StreamWriter(stream, Encoding.GetEncoding(1252)))
			{
				foreach (var record in records)
					writer.WriteLine(record);
			}
		}

		/// <summary>
		/// Compares each voucher total with the sum over its lines, counting missing line values as
		/// zero, and allows a difference of up to one. For example, amount 1000 against lines
		/// summing to 999.40 differs by 0.60 and passes, while 998.80 differs by 1.20 and throws.
		/// The net and VAT totals are checked only when the voucher has them.
		/// </summary>
		private static void ValidateInvoiceLineAmounts(IVoucher voucher)
		{
			var amountDiff = voucher.Amount - voucher.Lines.Sum(v => v.Amount.GetValueOrDefault());
			if (Math.Abs(amountDiff) > 1)
				throw new Exception("Amount " + voucher.Amount.ToAmountString() + " on voucher does not match sum of lines (difference " + amountDiff.ToAmountString() + ")");

			if (voucher.NetAmount.HasValue)
			{
				var netAmountDiff = voucher.NetAmount.Value - voucher.Lines.Sum(v => v.NetAmount.GetValueOrDefault());
				if (Math.Abs(netAmountDiff) > 1)
					throw new Exception("NetAmount " + voucher.NetAmount.ToAmountString() + " on voucher does not match sum of lines (difference " + netAmountDiff.ToAmountString() + ")");
			}

			if (voucher.VatAmount.HasValue)
			{
				var vatAmountDiff = voucher.VatAmount.Value - voucher.Lines.Sum(v => v.VatAmount.GetValueOrDefault());
				if (Math.Abs(vatAmountDiff) > 1)
					throw new Exception("VatAmount " + voucher.VatAmount.ToAmountString() + " on voucher does not match sum of lines (difference " + vatAmountDiff.ToAmountString() + ")");
			}
		}

		private SyteVoInnfordringFileRecord GetInvoiceRecord(IVoucher voucher)
		{
			// A display number that is not purely numeric cannot go into the numeric invoice
			// number field, so it is put in front of the reference with ", " as separator.
			var ourReference = voucher.Properties.TryGet("OurReference");
			if (!voucher.GetDisplayNumber().IsNumber())
				ourReference = voucher.GetDisplayNumber().Append(ourReference, ", ", true);

			// The record stores the number as a 32-bit int, so values outside 0 to int.MaxValue
			// are rejected before conversion.
			if (voucher.Number < 0)
				throw new Exception("Number can not be negative");
			if (voucher.Number > int.MaxValue)
				throw new Exception("SyteVo only supports 32-bit invoice numbers");

			return new SyteVoInnfordringInvoiceRecord
			{
				InvoiceDate = voucher.Date,
				DateDue = voucher.DateDue ?? voucher.Date,
				InterestType = null,
				InterestPercentage = null,
				InvoiceAmount = voucher.GetRemainder(),
				InvoiceNumber = (voucher.VoucherType.IsInvoiceOrUnspecified() ? voucher.InvoiceNumber : voucher.NumberFormatted).GetNumber(true).ToInt32(),
				Kid = voucher.Kid,
				CreditorReference = ourReference,
				ReminderDate = voucher.Properties.TryGet("ReminderDate").ParseDateNullable(CultureInfo.InvariantCulture),
				CollectionNoticeDate = voucher.Properties.TryGet("CollectionNoticeDate").ParseDateNullable(CultureInfo.InvariantCulture),
				NetAmount = voucher.NetAmount,
				VatAmount = voucher.VatAmount,
				DeliveryDate = voucher.DeliveryDate,
				DeliveryName = voucher.DeliveryAddress?.Name.GetValueOrDefault(voucher.Debtor.Name),
				DeliveryAddress = voucher.DeliveryAddress?.Address1.Append(voucher.DeliveryAddress.Address2, null, true),
				DeliveryZipCode = voucher.DeliveryAddress?.ZipCode,
				DeliveryCity = voucher.DeliveryAddress?.City,
				DebtorReference = voucher.DebtorReference,
				CaseReference = voucher.Properties.TryGet("CarRegistrationNumber").GetValueOrDefault(voucher.Text),
				OrderDate = null,
				CreditInvoiceNumber = voucher.CreditInvoiceNumber,
				CurrencyCode = voucher.Currency,
				ClaimReason = DefaultClaimReasonText?.Replace("[Department]", voucher.Department)
			};
		}

		/// <summary>
		/// Yields the records for one invoice line. The first text chunk carries all the values,
		/// and each further chunk becomes a text-only record with zero amounts.
		/// </summary>
		private static IEnumerable<SyteVoInnfordringInvoiceLineRecord> GetInvoiceLineRecords(IInvoiceLine line)
		{
			decimal amount;
			decimal netAmount;
			decimal vatPercentage;
			decimal netUnitPrice;

			// A line with no quantity and no amounts is text-only. With empty text it yields
			// nothing; otherwise its values are zero apart from any unit price.
			if (line.Quantity == null && line.NetAmount == null && line.VatAmount == null && line.Amount == null)
			{
				// Text-only line
				if (line.Text.IsNullOrEmpty())
					yield break;

				amount = 0;
				netAmount = 0;
				vatPercentage = 0;
				netUnitPrice = line.NetUnitPrice ?? 0;
			}
			else
			{
				// All other lines must have Amount and NetAmount; the VAT percentage and unit
				// price are derived from the line.
				if (line.Amount == null)
					throw new Exception("Amount must be specified on all lines");
				amount = line.Amount.Value;

				if (line.NetAmount == null)
					throw new Exception("NetAmount must be specified on all lines");
				netAmount = line.NetAmount.Value;

				vatPercentage = line.GetVatPercentage();
				netUnitPrice = line.GetNetUnitPrice();
			}

			var quantity = line.Quantity;
			// A negative unit price is made positive and its sign moved to the quantity, keeping
			// the line total's sign: price -50 with quantity 2 becomes price 50 with quantity -2.
			if (netUnitPrice < 0)
			{
				netUnitPrice = -netUnitPrice;
				quantity = -quantity;
			}

			// The text is split by SplitToLines(65), and each chunk is paired with its index so
			// the first can be told apart.
			foreach (var textLine in line.Text.SplitToLines(65).Select((text, index) => new { Line = text, Index = index }))
			{
				if (textLine.Index == 0)
				{
					// A discount needs a quantity. A null result, or one at or below -100, is left
					// empty because the lifted comparison is false.
					var discountPercentage = quantity.HasValue
						? InvoiceLineExtensions.GetDiscountPercentage(netUnitPrice, quantity.Value, netAmount)
						: (decimal?)null;

					yield return new SyteVoInnfordringInvoiceLineRecord
					{
						ProductNumber = line.ProductNumber,
						Text = textLine.Line,
						UnitCode = line.UnitCode,
						Quantity = quantity,
						NetUnitPrice = netUnitPrice,
						VatPercentage = vatPercentage,
						Amount = amount,
						NetAmount = netAmount,
						SalesAccount = line.SalesAccount,
						DiscountPercentage = discountPercentage > -100 ? discountPercentage : null
					};
				}
				else
				{
					yield return new SyteVoInnfordringInvoiceLineRecord
					{
						Text = textLine.Line,
						Quantity = 0,
						NetUnitPrice = 0,
						Amount = 0,
						NetAmount = 0
					};
				}
			}
		}

		/// <summary>
		/// Builds a payment record with the amount negated, so a payment held as -500 is exported
		/// as 500.
		/// </summary>
		private static SyteVoInnfordringFileRecord GetPaymentRecord(IVoucher payment)
		{
			return new SyteVoInnfordringPaymentRecord
			{
				VoucherNumber = payment.NumberFormatted,
				Date = payment.Date,
				Amount = -payment.Amount,
				InvoiceNumber = payment.InvoiceNumber,
				CreditorAccountNumber = payment.CreditorBankAccountNumber,
				DebtorAccountNumber = payment.BankAccountNumber
			};
		}
	}
}
