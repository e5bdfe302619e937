/*
 * Turns a batch of invoice vouchers into one order import file and writes it to a stream. Write
 * first adds one customer record per debtor number, collected from the vouchers and from their
 * ledger transactions. It then adds one product record per product number, and finally, for each
 * qualifying invoice, an order record followed by its order line records. A single running counter
 * numbers every record in the order it is created. The injected address extractor is shared state:
 * its default country code is filled in from CreditorCountryCode when unset, and it is handed to
 * each order record.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.UniMicro
{
	public class UniMicroOrderFileWriter : IVoucherFileWriter
	{
		private readonly AddressExtractor _addressExtractor;
		private readonly VoucherType[] _supportedVoucherTypes = { VoucherType.CreditVoucher, VoucherType.Invoice, VoucherType.Invoice9 };

		public UniMicroOrderFileWriter(AddressExtractor addressExtractor)
		{
			_addressExtractor = addressExtractor;
		}

		/// <summary>
		/// Serves as the extractor's fallback country. It is also the country passed when deriving
		/// VAT rates, with "NO" as its own fallback through GetValueOrDefault.
		/// </summary>
		public string CreditorCountryCode { get; set; }

		public void Write(Stream stream, IEnumerable<IVoucher> vouchers)
		{
			if (vouchers == null) throw new ArgumentNullException("vouchers");
			// This only fills a missing default, so the first creditor country set here stays on
			// the extractor for later calls, even if CreditorCountryCode changes.
			if (_addressExtractor.DefaultCountryCode == null)
				_addressExtractor.DefaultCountryCode = CreditorCountryCode;

			var voucherCollection = vouchers.ToCollection();

			// The check runs before any record is built, so one unsupported voucher fails the
			// whole batch and nothing is written.
			if (voucherCollection.Any(i => !_supportedVoucherTypes.Contains(i.VoucherType)))
			{
				throw new NotSupportedException("Supported voucher types are " 
					+ string.Join(", ", _supportedVoucherTypes));
			}

			var file = new UniMicroFile();
			int lineNumber = 0;

			// Debtor info comes from two sources, vouchers and ledger transactions, each grouped
			// per debtor. For each debtor, a currency and a credit day count are picked by
			// MostFrequent over invoice items only. Union keeps the first of equal items, and
			// equality is by debtor number, so when a debtor appears in both sources the
			// voucher-based currency and credit days win.
			var actorInfos = 
				(from v in voucherCollection
				 where v?.Debtor != null
				 group v by new { v.Debtor } into g
				 select new UniMicroActorInfo(
					g.Key.Debtor,
					currency: g.Where(i => !i.Currency.IsNullOrEmpty() && i.VoucherType.IsInvoice()).MostFrequent(i => i.Currency),
					creditDays:
						g.Where(i => i.DateDue.HasValue && i.VoucherType.IsInvoice()).MostFrequent(i =>
						{
							// Credit days are the due date minus the voucher date in whole days.
							// Convert.ToInt32 rounds half to even, so 30 days gives 30 and 14.5
							// days gives 14.
							var days = i.DateDue - i.Date;
							return (int?)Convert.ToInt32(days?.TotalDays);
						})
					))
			.Union(
				from v in voucherCollection
				from t in v.LedgerTransactions ?? Enumerable.Empty<ILedgerTransaction>()
				where t.Debtor != null
				group t by new { t.Debtor } into g
				select new UniMicroActorInfo(
					g.Key.Debtor,
					currency: g.Where(t => !t.Currency.IsNullOrEmpty() && t.VoucherType.IsInvoice()).MostFrequent(t => t.Currency),
					creditDays: g.Where(i => i.DateDue.HasValue && i.VoucherType.IsInvoice()).MostFrequent(i =>
					{
						var days = i.DateDue - i.Date;
						return Convert.ToInt32(days?.TotalDays);
					})
					)
				);

			foreach (var info in actorInfos.Distinct())
			{
				var actor = info.Actor;
				file.Records.Add(new UniMicroCustomerFileRecord(++lineNumber)
				{
					Number = actor.Number,
					Name = actor.Name,
					Address1 = actor.Address?.Address1,
					Address2 = actor.Address?.Address2,
					Category = actor.CustomerGroup.IsNumber() ? actor.CustomerGroup.ToInt32Nullable() : null,
					City = actor.Address?.City,
					ZipCode = actor.Address?.ZipCode,
					Country = actor.Address?.Country,
					CountryCode = actor.Address?.CountryCode,
					VatNumber = actor.OrganisationNumber,
					Phone = actor.Phone,
					CurrencyCode = info.Currency,
					CreditDays = info.CreditDays
					});
			}

			// Product numbers are gathered over all vouchers, including ones later skipped for
			// orders, so a product record can exist that no order line uses.
			foreach (var group in from v in voucherCollection
								  from l in v.Lines
								  where l.ProductNumber.IsNotNullOrEmpty()
								  group l by l.ProductNumber)
			{
				// When a product number appears on several lines, the last of them supplies the
				// name and unit code.
				var lineExample = group.Last();
				
				file.Records.Add(new UniMicroProductFileRecord(++lineNumber)
				{
					ProductNumber = group.Key,
					ProductName = lineExample.GetProductName(),
					UnitCode = lineExample.UnitCode,
				});
			}

			foreach (var inv in voucherCollection)
			{
				try
				{
					// An order is written only for an invoice-type or Invoice9 voucher that has
					// lines and whose net plus VAT over all lines is not zero.
					if (!(inv.VoucherType.IsInvoice() || inv.VoucherType == VoucherType.Invoice9))
						continue;

					if (inv.Lines == null)
						continue;

					// Missing amounts count as zero. For example, lines of net 100 with VAT 25 and
					// net -100 with VAT -25 sum to 0, and the invoice is dropped without error.
					if (inv.Lines.Sum(l => l.NetAmount.GetValueOrDefault() + l.VatAmount.GetValueOrDefault()) == 0)
						continue;

					var lines = new List<UniMicroOrderLineFileRecord>();

					foreach (var line in inv.Lines.Where(l => l.InvoiceLineType != InvoiceLineType.Subtotal))
					{
						try
						{
							var quantity = line.Quantity.GetValueOrDefault();
							// A line with an amount but no quantity gets quantity 1 with the
							// amount's sign, so amount -250 with no quantity becomes -1.
							if (quantity == 0 && line.Amount != 0)
								quantity = line.Amount < 0 ? -1 : 1;
							// The discount is the line's own percentage if present. Otherwise it
							// is one derived from net unit price, quantity and net amount, and
							// failing that it is 0.
							var discount = line.DiscountPercentage ?? InvoiceLineExtensions.TryGetDiscountPercentage(line.NetUnitPrice, quantity, line.NetAmount) ?? 0;
							decimal price;
							// A negative discount is not written: it becomes 0, and the price is
							// recomputed without the line's net unit price.
							if (discount < 0)
							{
								discount = 0;
								price = InvoiceLineExtensions.GetNetUnitPrice(null, line.Amount, line.NetAmount, quantity, 0);
							}
							else
								price = InvoiceLineExtensions.GetNetUnitPrice(line.NetUnitPrice, line.Amount, line.NetAmount, quantity, discount);

							UniMicroInvoiceLineVatCode vatCode;
							
							// The VAT code is chosen in this order. A zero net amount means VAT
							// free. A sales account matching a Sales ledger transaction takes the
							// VAT class from the ledger. Otherwise the rate is derived from the
							// line's net and VAT amounts, which must both be present.
							if (line.NetAmount.GetValueOrDefault() == 0)
							{
								vatCode = UniMicroInvoiceLineVatCode.VatFree;
							}
							else if (!string.IsNullOrEmpty(line.SalesAccount) &&
								inv.LedgerTransactions != null &&
								inv.LedgerTransactions.Any(t => 
										t.LedgerType == LedgerType.Sales && 
										t.AccountNumber.EqualText(line.SalesAccount)))
							{
								VatClass vatClass = line.GetVatClassFromLedgerTransactions(inv.LedgerTransactions);

								// Medium and High share one code, and any class not listed here
								// throws, failing the whole invoice.
								if (vatClass == VatClass.Medium || vatClass == VatClass.High)
									vatCode = UniMicroInvoiceLineVatCode.HighVatExcluded;
								else if (vatClass == VatClass.Low)
									vatCode = UniMicroInvoiceLineVatCode.LowVatExcluded;
								else if (vatClass == VatClass.Exempt)
									vatCode = UniMicroInvoiceLineVatCode.Exempt;
								else if (vatClass == VatClass.Free)
									vatCode = UniMicroInvoiceLineVatCode.VatFree;
								else
									throw new NotImplementedException("Not yet implemented for VAT class " + vatClass);
							}
							else
							{
								if (!line.NetAmount.HasValue || !line.VatAmount.HasValue)
									throw new InvalidOperationException("Net and Vat amount is required on invoice lines");
								var vatRate = VatRateMapping.GetVatRate(line.NetAmount.Value, line.VatAmount.Value, inv.Date, CreditorCountryCode.GetValueOrDefault("NO"));
								if (vatRate == VatRate.High || vatRate == VatRate.Mid)
									vatCode = UniMicroInvoiceLineVatCode.HighVatExcluded;
								else if (vatRate == VatRate.Low)
									vatCode = UniMicroInvoiceLineVatCode.LowVatExcluded;
								else if (vatRate == VatRate.Free)
									vatCode = UniMicroInvoiceLineVatCode.VatFree;
								else
									throw new NotImplementedException("Not yet implemented for VAT rate " + vatRate);
							}

							lines.Add(new UniMicroOrderLineFileRecord(++lineNumber)
							{
								Price = price,
								Discount = discount,
								CustomerNumber = inv.Debtor.Number,
								ProductNumber = line.ProductNumber,
								ProductText = line.Text,
								Quantity = quantity,
								VatCode = vatCode,
								UnitCode = line.UnitCode,
								DepartmentNumber = line.DepartmentCode.IsNumber() ? line.DepartmentCode.ToInt32() : (int?)null,
								ProjectNumber = line.ProjectCode.IsNumber() ? line.ProjectCode.ToInt32() : (int?)null
							});
						}
						catch (Exception exception)
						{
							// The message carries the failing line's amounts and sales account,
							// and the outer handler wraps it again with the invoice number.
							throw new Exception("Failed to add invoice line with amount " + line.Amount.ToAmountString() 
								+ ", net " + line.NetAmount.ToAmountString()
								+ ", sales account " + line.SalesAccount, 
								exception);
						}
					}

					// The order record is added ahead of its lines even though it was numbered
					// after them, so the file holds 7, 5, 6 in the example above.
					file.Records.Add(new UniMicroOrderFileRecord(_addressExtractor, ++lineNumber)
					{
						Status = inv.CashInvoice == true ? UniMicroInvoiceStatus.ProformaCash : UniMicroInvoiceStatus.Proforma,
						Address1 = inv.Debtor.Address?.Address1,
						Address2 = inv.Debtor.Address?.Address2,
						Amount = inv.Amount,
						City = inv.Debtor.Address?.City,
						CustomerName = inv.Debtor.Name,
						OrderNumber = inv.NumberFormatted.ToInt32(),
						CustomerNumber = inv.Debtor.Number,
						OrderDate = inv.Date,
						DeliveryDate = inv.DeliveryDate,
						DeliveryAddress = inv.DeliveryAddress?.AsAddress()?.ToString(),
						YourReference = inv.DebtorReference,
						OurReference = inv.Properties.TryGet("OurReference"),
						SalesPersonNumber = inv.SalesPerson.IsNumber() ? inv.SalesPerson.ToInt32Nullable() : null,
						Lines = lines,
						VatAmount = inv.VatAmount,
						ZipCode = inv.Debtor.Address?.ZipCode,
						ProjectNumber = inv.ProjectCode.IsNumber() ? inv.ProjectCode.ToInt32Nullable() : null,
						DepartmentNumber = inv.DepartmentCode.IsNumber() ? inv.DepartmentCode.ToInt32Nullable() : null,
						Text = inv.Text,
						NetAmount = inv.NetAmount,
						VatPercentage = inv.GetVatPercentage()
					});

					file.Records.AddRange(lines);
				}
				catch (Exception exception)
				{
					throw new Exception("Failed to write invoice " + inv.NumberFormatted, exception);
				}
			}

			// Nothing reaches the stream until every record is built, so an exception anywhere
			// above leaves the stream untouched by this method.
			file.WriteTo(stream);
		}

		/// <summary>
		/// Carries one debtor together with the currency and credit days chosen for its customer
		/// record.
		/// </summary>
		class UniMicroActorInfo
		{
			public UniMicroActorInfo(IDebtor actor, string currency, int? creditDays)
			{
				Actor = actor;
				Currency = currency;
				CreditDays = creditDays;
			}

			public IDebtor Actor { get; }
			public string Currency { get; }
			public int? CreditDays { get; }

			/// <summary>
			/// Equality and the hash are both by debtor number, so two debtors with the same
			/// number are merged by Distinct.
			/// </summary>
			public override int GetHashCode() => (Actor?.Number)?.GetHashCode() ?? 0;

			public override bool Equals(object obj)
			{
				var otherInfo = obj as UniMicroActorInfo;
				// Two infos whose debtors are both null, or both lack a number, also count as
				// equal.
				return otherInfo != null && otherInfo.Actor?.Number == Actor?.Number;
			}
		}
	}
}
