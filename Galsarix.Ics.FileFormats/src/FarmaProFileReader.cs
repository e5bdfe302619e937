/*
 * Reads an XML accounting export and lazily yields vouchers from up to three sections of the root
 * element. Invoices with their lines come first. Next come either cash-register settlements as
 * ledger postings (when ReadAllTransactions is set) or fully paid cash invoice payments (when only
 * ReadCashInvoicePayments is set). Receivable invoices come last. The whole document is loaded
 * before the first voucher is yielded. Both flags are read only when enumeration reaches that
 * section, so they can still be changed after Read is called but before the results are
 * enumerated.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using Galsarix.Ics.FileFormats.Xml;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
	[FileFormatType(FileFormatType.Xml)]
	public class FarmaProFileReader : IInvoiceFileReader
	{
		/// <summary>
		/// Namespace of the receivable section read last; its wrapper element RegnskapKasseDS is
		/// shared with the cash settlement section, which uses the third namespace below.
		/// </summary>
		private readonly XNamespace _ns = "http://naf-data.no/FarmaPro/Vitus/RegnskapKasseDS.xsd";
		private readonly XNamespace _ns2 = "http://naf-data.no/FarmaPro/SykehusApotek/RegnskapFakturaDS.xsd";
		private readonly XNamespace _nsSykehusApotekKasse = "http://naf-data.no/FarmaPro/SykehusApotek/RegnskapKasseDS.xsd";

		/// <summary>
		/// When true, cash settlements are read as ledger vouchers and ReadCashInvoicePayments is
		/// ignored, because the two branches are exclusive.
		/// </summary>
		public bool ReadAllTransactions { get; set; }

		/// <summary>
		/// Has effect only when ReadAllTransactions is false.
		/// </summary>
		public bool ReadCashInvoicePayments { get; set; }

		public IEnumerable<IVoucher> Read(Stream stream)
		{
			// Read is an iterator, so this runs on the first MoveNext; the reader is disposed when
			// enumeration finishes or the enumerator is disposed, and with default settings the
			// caller's stream stays open.
			using (var xmlReader = XmlReader.Create(stream))
			{
				var document = XElement.Load(xmlReader);

				// The wrapper elements are direct children of the root and have no namespace; only
				// their inner elements are qualified.
				var solutionElement = document.Element("RegnskapFakturaDS")?.Element(_ns2 + "RegnskapUttrekkFaktura");
				if (solutionElement != null)
				{
					foreach (var debtorOwnerElement in solutionElement.Elements(_ns2 + "Kunde"))
					{
						foreach (var voucherElement in debtorOwnerElement.Elements(_ns2 + "Faktura"))
						{
							// Built once per invoice from the customer element, so every invoice
							// of one customer gets the same fallback address.
							var debtorOwnerAddress = new Address
							{
								Address1 = debtorOwnerElement.GetElementValue("Adresse1", _ns2),
								Address2 = debtorOwnerElement.GetElementValue("Adresse2", _ns2),
								ZipCode = debtorOwnerElement.GetElementValue("PostNr", _ns2),
								City = debtorOwnerElement.GetElementValue("PostStedNavn", _ns2)
							};
							// The override recipient becomes Address1 and both override address
							// lines are joined into Address2; this address wins unless
							// IsNullOrEmpty reports it empty.
							var debtorAddress = new Address
							{
								Address1 = debtorOwnerElement.GetElementValue("OverstyrtAdressat", _ns2),
								Address2 = debtorOwnerElement.GetElementValue("OverstyrtAdresse1", _ns2).Append(debtorOwnerElement.GetElementValue("OverstyrtAdresse2", _ns2)),
								ZipCode = debtorOwnerElement.GetElementValue("OverstyrtPostNr", _ns2),
								City = debtorOwnerElement.GetElementValue("OverstyrtPostedNavn", _ns2)
							};
							// The dates are parsed with the current culture, unlike the invoice
							// amount below, which uses the invariant culture.
							var voucher = new Voucher
							{
								NumberFormatted = voucherElement.GetElementValue("FakturaNr", _ns2),
								Date = DateTime.Parse(voucherElement.GetElementValue("FakturaDato", _ns2)),
								DateDue = DateTime.Parse(voucherElement.GetElementValue("ForfallsDato", _ns2)),
								Kid = voucherElement.GetElementValue("KId", _ns2),
								Debtor =
									new Debtor
									{
										Number = debtorOwnerElement.GetElementValue("KundeNr", _ns2),
										Name = (debtorOwnerElement.GetElementValue("Fornavn", _ns2) + " " + debtorOwnerElement.GetElementValue("EtternavnFirma", _ns2)).Trim(),
										Address = debtorAddress.IsNullOrEmpty() ? debtorOwnerAddress : debtorAddress,
										Phone = debtorOwnerElement.GetElementValue("Telefon", _ns2),
										Email = debtorOwnerElement.GetElementValue("EPost", _ns2)
									}
							};
							var voucherAmount = decimal.Parse(voucherElement.GetElementValue("FakturaBelop", _ns2), CultureInfo.InvariantCulture);
							// A positive invoice is treated as a credit note when it credits the
							// customer's own account number. For example, FakturaBelop 250 with
							// KreditKontoNr equal to KundeNr gives Amount -250, while an amount
							// that is already -250 stays -250.
							if (voucherElement.GetElementValue("KreditKontoNr", _ns2) == debtorOwnerElement.GetElementValue("KundeNr", _ns2) /* this is a creditnote */ && voucherAmount > decimal.Zero)
							{
								voucher.Amount = -voucherAmount;
							}
							else
							{
								voucher.Amount = voucherAmount;
							}
							var voucherLines = new List<InvoiceLine>();
							foreach (var voucherLineElement in voucherElement.Elements(_ns2 + "FakturaLinje"))
							{
								// A missing line amount counts as zero rather than failing the
								// invoice.
								var amount = voucherLineElement.GetDecimal("Belop", _ns2) ?? 0;
								var creditAccount = voucherLineElement.GetElementValue("KreditKontoNr", _ns2);
								var debitAccount = voucherLineElement.GetElementValue("DebetKontoNr", _ns2);
								string account;
								decimal gross;
								// The debit account takes precedence, and a debited line gets a
								// negated gross, so debit lines come out negative and credit lines
								// positive.
								if (!debitAccount.IsNullOrDefault("0"))
								{
									account = debitAccount;
									gross = -amount;
								}
								else
								{
									account = creditAccount;
									gross = amount;
								}
								// MVASats is a percentage; a null rate stays null through the
								// division and then becomes 0. At 25 the rate is 0.25, so a gross
								// of 125 gives net 100 and VAT 25, and a debited 125 gives -125,
								// -100 and -25.
								var vatRate = voucherLineElement.GetDecimal("MVASats", _ns2) / 100 ?? 0;
								var net = gross / (1 + vatRate);
								var vatAmount = gross - net;
								var vareGruppeNo = voucherLineElement.GetElementValue("VareGruppeNr", _ns2);
								var vareGruppeName = voucherLineElement.GetElementValue("VareGruppeNavn", _ns2);
								var voucherlineType = voucherLineElement.GetElementValue("FakturaLinjeType", _ns2);

								// The text is the product group number and name, followed by the
								// line type after a comma.
								voucherLines.Add(new InvoiceLine
								{
									Amount = gross,
									NetAmount = net,
									VatAmount = vatAmount,
									SalesAccount = account,
									Text = (vareGruppeNo + " " + vareGruppeName).Append(voucherlineType, ", "),
								});
							}
							// Lines are attached just before the voucher is yielded, so the
							// consumer sees each invoice complete.
							voucher.Lines = voucherLines.ToArray();
							yield return voucher;
						}
					}
				}
				if (ReadAllTransactions)
				{
					// This uses the same RegnskapKasseDS wrapper as the receivable section at the
					// end, but a different namespace, so the two sections are selected
					// independently.
					var regnskapKasse = document.Element("RegnskapKasseDS")?.Element(_nsSykehusApotekKasse + "RegnskapUttrekkKasse");
					if (regnskapKasse != null)
					{
						foreach (var kasseOppgjorElement in regnskapKasse.Elements(_nsSykehusApotekKasse + "KasseOppgjor"))
						{
							var kasseOppgjorNr = kasseOppgjorElement.GetElementValue("KasseOppgjorNr", _nsSykehusApotekKasse);
							var voucher = new Voucher
							{
								VoucherType = VoucherType.CashRegister,
								NumberFormatted = kasseOppgjorNr,
								Date = kasseOppgjorElement.GetElementValue("GodkjentStatusDatoTid", _nsSykehusApotekKasse).ParseDate(CultureInfo.InvariantCulture)
							};
							var ledgerTransactions = new List<LedgerTransaction>();
							foreach (var ledgerTransactionElement in kasseOppgjorElement.Elements(_nsSykehusApotekKasse + "KasseOppgjorKontering"))
							{
								var amount = ledgerTransactionElement.GetDecimal("Belop", _nsSykehusApotekKasse).GetValue();
								var creditAccount = ledgerTransactionElement.GetElementValue("KreditKontoNr", _nsSykehusApotekKasse);
								var debitAccount = ledgerTransactionElement.GetElementValue("DebetKontoNr", _nsSykehusApotekKasse);
								string account;
								decimal debit;
								decimal credit;
								string taxCode;
								// Unlike invoice lines, the credit side is checked first here. The
								// amount keeps its sign and goes into either the Credit or the
								// Debit column, and the tax code comes from the same side.
								if (!creditAccount.IsNullOrDefault("0"))
								{
									account = creditAccount;
									credit = amount;
									debit = 0;
									taxCode = ledgerTransactionElement.GetElementValue("CrTxCd", _nsSykehusApotekKasse);
								}
								else
								{
									account = debitAccount;
									debit = amount;
									credit = 0;
									taxCode = ledgerTransactionElement.GetElementValue("DbTxCd", _nsSykehusApotekKasse);
								}
								var creditAccountClass = ledgerTransactionElement.GetElementValue("CrAcCl", _nsSykehusApotekKasse);
								var debitAccountClass = ledgerTransactionElement.GetElementValue("DbAcCl", _nsSykehusApotekKasse);
								// The account class is chosen separately from the account. The
								// credit class wins unless it is the default "0", even when the
								// debit account was chosen above.
								var ledgerAccountClass = creditAccountClass.IsNullOrDefault("0")
									? debitAccountClass
									: creditAccountClass;
								LedgerType ledgerType;
								// Only class 1 (balance) and class 3 (ledger) are accepted. Any
								// other class throws mid-enumeration, so vouchers already yielded
								// stay consumed and the rest of the file is not read.
								switch (ledgerAccountClass)
								{
									case "1":
										ledgerType = LedgerType.Balance;
										break;
									case "3":
										ledgerType = LedgerType.Ledger;
										break;
									default:
										throw new Exception("Unknown account class '" + ledgerAccountClass + "'. CrAcCl=" + creditAccountClass + ",DbAcCl=" + debitAccountClass + ",KreditKontoNr=" + creditAccount + ",DebetKontoNr=" + debitAccount);
								}
								var kasseKonteringType = ledgerTransactionElement.GetElementValue("KasseKonteringType", _nsSykehusApotekKasse);
								var linjeType = ledgerTransactionElement.GetElementValue("LinjeType", _nsSykehusApotekKasse);
								// The percentage is converted to a fraction and mapped to a VAT
								// class using the settlement date and the country code NO.
								var vatClass = VatRateMapping.GetVatRate(ledgerTransactionElement.GetDecimal("MVASats", _nsSykehusApotekKasse).GetValue() / 100, voucher.Date, "NO").ToVatClass();

								ledgerTransactions.Add(new LedgerTransaction
								{
									Debit = debit,
									Credit = credit,
									AccountNumber = account,
									Text = kasseKonteringType.Append(linjeType, ", "),
									TaxCode = taxCode,
									LedgerType = ledgerType,
									VoucherNumber = kasseOppgjorNr,
									VoucherType = VoucherType.CashRegister,
									VatClass = vatClass,
									AmountClass = AmountClass.PaymentAmount
								});
							}
							// The voucher amount is the total of the debit column. For example,
							// postings debiting 100 and 25 plus a credit of 125 give Amount 125.
							voucher.Amount = ledgerTransactions.Sum(l => l.Debit);
							voucher.LedgerTransactions = ledgerTransactions.ToArray();
							// Settlements with no postings are dropped.
							if (ledgerTransactions.Any())
							{
								yield return voucher;
							}
						}
					}
				}
				else if (ReadCashInvoicePayments)
				{
					var regnskapKasse = document.Element("RegnskapKasseDS")?.Element(_nsSykehusApotekKasse + "RegnskapUttrekkKasse");
					if (regnskapKasse != null)
					{
						foreach (var kasseOppgjorElement in regnskapKasse.Elements(_nsSykehusApotekKasse + "KasseOppgjor"))
						{
							// Each settlement can hold several invoice payments, and each fully
							// paid one becomes its own voucher.
							foreach (var fakturaInnbetalingKasseElement in kasseOppgjorElement.Elements(_nsSykehusApotekKasse + "FakturaInnbetalingKasse"))
							{
								// Use FulltBetaltDato if FakturaBelop has been fully paid
								var fullyPaidDate = fakturaInnbetalingKasseElement.GetElementValue("FulltBetaltDato", _nsSykehusApotekKasse).ParseDateNullable();
								if (fullyPaidDate == null)
								{
									continue;
								}

								// The payment amount is the negated invoice amount, with a missing
								// amount counted as 0. The debtor is identified by the credited
								// account number, and the currency is fixed to NOK.
								var voucher = new Voucher
								{
									VoucherType = VoucherType.CashPayment,
									NumberFormatted = fakturaInnbetalingKasseElement.GetElementValue("KasseEkspNr", _nsSykehusApotekKasse),
									InvoiceNumber = fakturaInnbetalingKasseElement.GetElementValue("FakturaNr", _nsSykehusApotekKasse),
									Date = fullyPaidDate.Value,
									Amount = -(fakturaInnbetalingKasseElement.GetDecimal("FakturaBelop", _nsSykehusApotekKasse) ?? 0),
									Kid = fakturaInnbetalingKasseElement.GetElementValue("KId", _nsSykehusApotekKasse),
									Debtor = new Debtor
									{
										Number = fakturaInnbetalingKasseElement.GetElementValue("KreditKontoNr", _nsSykehusApotekKasse)
									},
									Currency = "NOK"
								};
								yield return voucher;
							}
						}
					}
				}

				// This section is read whatever the flags are set to. Each Kundefordring element
				// is one invoice that carries its customer fields inline, and it has no invoice
				// lines.
				var regnskapKundeFordring = document.Element("RegnskapKasseDS")?.Element(_ns + "RegnskapUttrekkKasse");
				if (regnskapKundeFordring != null)
				{
					foreach (var debtorOwnerElement in regnskapKundeFordring.Elements(_ns + "Kundefordring"))
					{
						var voucher = new Voucher
						{
							NumberFormatted = debtorOwnerElement.GetElementValue("FakturaNr", _ns),
							Date = DateTime.Parse(debtorOwnerElement.GetElementValue("FakturaDato", _ns)),
							DateDue = DateTime.Parse(debtorOwnerElement.GetElementValue("ForfallsDato", _ns)),
							Kid = debtorOwnerElement.GetElementValue("KId", _ns),
							Debtor =
								new Debtor
								{
									Number = debtorOwnerElement.GetElementValue("KundeNr", _ns),
									Name = (debtorOwnerElement.GetElementValue("Fornavn", _ns) + " " + debtorOwnerElement.GetElementValue("EtternavnFirma", _ns)).Trim(),
									Address =
									new Address
									{
										Address1 = debtorOwnerElement.GetElementValue("Adresse1", _ns),
										Address2 = debtorOwnerElement.GetElementValue("Adresse2", _ns),
										ZipCode = debtorOwnerElement.GetElementValue("PostNr", _ns),
										City = debtorOwnerElement.GetElementValue("PostStedNavn", _ns)
									},
									Phone = debtorOwnerElement.GetElementValue("Telefon", _ns)
								},
							Text = debtorOwnerElement.GetElementValue("Txt", _ns)
						};
						// The same credit note rule as for invoices applies: a positive amount
						// whose credited account equals the customer number is negated.
						var voucherAmount = debtorOwnerElement.GetDecimal("FakturaBelop", _ns).GetValue();
						if (debtorOwnerElement.GetElementValue("KreditKontoNr", _ns) == debtorOwnerElement.GetElementValue("KundeNr", _ns) /* this is a creditnote */ && voucherAmount > decimal.Zero)
						{
							voucher.Amount = -voucherAmount;
						}
						else
						{
							voucher.Amount = voucherAmount;
						}
						yield return voucher;
					}
				}
			}
		}
	}
}
