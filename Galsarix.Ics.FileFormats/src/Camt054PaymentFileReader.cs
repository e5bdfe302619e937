/*
 * Reads a camt.054 (version 001.02) debit/credit notification from a stream and turns its
 * transaction details into CreditorPayment objects. Read buffers the whole stream so it can hash
 * it with SHA-256. It then walks report, notification, entry and transaction detail in turn. Each
 * entry is checked for its credit/debit indicator, status and bank transaction code, and is
 * skipped or rejected before a template payment is built from it. Every TxDtls element gets a deep
 * clone of that template, refined with its own amounts, debtor and remittance data, and structured
 * remittance blocks in a matching currency can split off extra payments whose amounts are taken
 * out of the clone. The collected payments are returned through a lazy projection that applies
 * FixEncoding and then stores each payment's own JSON in its properties.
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
using Newtonsoft.Json;

namespace Galsarix.Ics.FileFormats
{
	/// <summary>
	/// Serves both reader interfaces from one parsing routine; payments are produced per
	/// transaction detail, not per entry.
	/// </summary>
	[FileFormatType(FileFormatType.Xml)]
	public class Camt054PaymentFileReader : IInvoiceFileReader, ICreditorPaymentFileReader
	{
		/// <summary>
		/// Every element lookup is qualified with this namespace, so a document in another camt.054
		/// version matches no BkToCstmrDbtCdtNtfctn element and yields an empty result instead of
		/// an error.
		/// </summary>
		private readonly XNamespace _ns = "urn:iso:std:iso:20022:tech:xsd:camt.054.001.02";

		/// <summary>
		/// Forwards to the public Read; returning the creditor payments as IVoucher relies on
		/// IEnumerable covariance, so both interfaces see the same objects.
		/// </summary>
		IEnumerable<IVoucher> IInvoiceFileReader.Read(Stream stream)
		{
			return Read(stream);
		}

		public IEnumerable<ICreditorPayment> Read(Stream stream)
		{
			//create a sha256 checksum of the original file
			MemoryStream fileStream = new MemoryStream();
			// The input is copied from its current position into memory so the same bytes feed
			// both the hash and the XML parser. The position reset is needed because CopyTo leaves
			// the copy at its end, and parsing from there would find no content.
			stream.CopyTo(fileStream);
			fileStream.Position = 0;

			// The hash is stored on every payment as SourceFileHash, so all payments from one file
			// share it.
			string sourceHash = fileStream.ToArray().HashSha256();

			// This list is filled completely inside the using block; the returned sequence is a
			// lazy projection over it, so FixEncoding and JSON serialization run only when the
			// caller enumerates, and again on every enumeration.
			List<CreditorPayment> invoicePayments = new List<CreditorPayment>();

			using (XmlReader xmlReader = XmlReader.Create(fileStream))
			{
				XElement xml = XElement.Load(xmlReader);

				// Descendants is used at each level, so matching elements are found however deeply
				// they are nested, not only as direct children.
				foreach (XElement report in xml.Descendants(_ns + "BkToCstmrDbtCdtNtfctn"))
				{
					// Report (one per account per day)
					foreach (XElement notification in report.Descendants(_ns + "Ntfctn"))
					{
						XElement ntfctnAcct = notification.Element(_ns + "Acct");
						XElement ntfctnAcctOwnr = ntfctnAcct?.Element(_ns + "Ownr");
						XElement ntfctnAcctOwnrPstlAdr = ntfctnAcctOwnr?.Element(_ns + "PstlAdr");

						// This value is stored in the properties under
						// BkToCstmrDbtCdtNtfctn.Rpt.Id even though it is read from the Ntfctn
						// element.
						string ntfctnId = notification.GetElementValue("Id", _ns);

						// The notification's electronic sequence number is scaled by 1000 into the
						// payment Number; when it is missing, the nullable product falls back to
						// 0.
						long? ntfctnElctrncSeqNb = StringExtensions.ToInt64Nullable(notification.GetElementValue("ElctrncSeqNb", _ns));

						foreach (XElement transaction in notification.Descendants(_ns + "Ntry"))
						{
							// Any failure below, including the validation exceptions, is rewrapped
							// by the outer catch together with the entry's full XML.
							try
							{
								string ntryRef = transaction.GetElementValue("NtryRef", _ns);

								// Keeps only the digit characters of NtryRef, limited by
								// MaxLength(18, true), and parses them; 18 digits always fit in a
								// long. Example: "A-00045" gives 45. A missing NtryRef gives 0.
								long ntryRefNumberPart = ntryRef == null ? 0 : StringExtensions.ToInt64(new string(ntryRef.Where(char.IsNumber).ToArray()).MaxLength(18, true));

								string ntryCdtDbtInd = transaction.GetElementValue("CdtDbtInd", _ns);
								int amountSign;
								// CRDT maps to -1 and DBIT to +1, so a credit entry with Amt
								// 250.00 becomes -250.00. Any other or missing indicator aborts
								// the whole read through the catch blocks.
								if (ntryCdtDbtInd == "CRDT")
									amountSign = -1;
								else if (ntryCdtDbtInd == "DBIT")
									amountSign = 1;
								else
									throw new Exception($"Unknown credit/debit indicator: {ntryCdtDbtInd}");

								string ntrySts = transaction.GetElementValue("Sts", _ns);
								// Booked, informational and pending entries are all accepted
								// alike; any other status, including a missing one, throws.
								if (ntrySts != "BOOK" && ntrySts != "INFO" && ntrySts != "PDNG")
									throw new Exception($"Unknown payment status {ntrySts}");

								// When the payment Date is set, the value date wins over the
								// booking date, and today's date is used if both are missing.
								DateTime? ntryBookgDt = transaction.Element(_ns + "BookgDt")?.GetElementValue("Dt", _ns).ParseDateNullable();
								DateTime? ntryValDt = transaction.Element(_ns + "ValDt")?.GetElementValue("Dt", _ns).ParseDateNullable();

								// Only TxDtls inside NtryDtls produce payments; an entry without
								// NtryDtls, or with NtryDtls but no TxDtls, passes validation and
								// adds nothing.
								XElement transactionDetails = transaction.Element(_ns + "NtryDtls");

								// The account number is a deprecated element, but used by several banks in their CAMT054-files

								string ntfctnAcctIdNumber = null; // The account number
								XElement ntfctnAcctIdOthr = ntfctnAcct?.Element(_ns + "Id")?.Element(_ns + "Othr");
								// Only an Othr identifier whose scheme code is BBAN is taken as
								// the account number; with any other scheme the creditor keeps
								// just the IBAN.
								if (ntfctnAcctIdOthr?.Element(_ns + "SchmeNm").GetElementValue("Cd", _ns) == "BBAN")
									ntfctnAcctIdNumber = ntfctnAcctIdOthr.GetElementValue("Id", _ns);

								// The creditor is built from the notification's account data but
								// inside the entry loop, so each entry's payments get their own
								// Creditor instance. Address1 joins street name and building
								// number and trims the result, so if one part is null only the
								// other remains.
								Creditor notificationAccountOwner = new Creditor
								{
									Name = ntfctnAcctOwnr.GetElementValue("Nm", _ns),
									BankAccount = new BankAccount
									{
										Iban = ntfctnAcct?.Element(_ns + "Id")?.GetElementValue("IBAN", _ns),
										AccountNumber = ntfctnAcctIdNumber
									},
									Address = new Address
									{
										Address1 = (ntfctnAcctOwnrPstlAdr.GetElementValue("StrtNm", _ns) + " " + ntfctnAcctOwnrPstlAdr.GetElementValue("BldgNb", _ns)).Trim(),
										ZipCode = ntfctnAcctOwnrPstlAdr.GetElementValue("PstCd", _ns),
										City = ntfctnAcctOwnrPstlAdr.GetElementValue("TwnNm", _ns),
										CountryCode = ntfctnAcctOwnrPstlAdr.GetElementValue("Ctry", _ns)
									}
								};

								XElement bankTransactionCode = transaction.Element(_ns + "BkTxCd");

								// Domain, family and sub-family codes drive both the skip rules
								// below and the properties stored on each payment.
								XElement bankTransactionCodeDomn = bankTransactionCode?.Element(_ns + "Domn");
								string bankTransactionCodeDomnCd = bankTransactionCodeDomn?.GetElementValue("Cd", _ns);
								string bankTransactionCodeDomnFmlyCd = bankTransactionCodeDomn?.Element(_ns + "Fmly")?.GetElementValue("Cd", _ns);
								string bankTransactionCodeDomnFmlySubFmlyCd = bankTransactionCodeDomn?.Element(_ns + "Fmly")?.GetElementValue("SubFmlyCd", _ns);

								// These domains and family codes are not supported (between 2013 and 2017):
								if (bankTransactionCodeDomnCd == "CAMT" && bankTransactionCodeDomnFmlyCd == "ACCB") continue; // Foreign exchange account charges
								if (bankTransactionCodeDomnCd == "CAMT" && bankTransactionCodeDomnFmlyCd == "MCOP" && bankTransactionCodeDomnFmlySubFmlyCd == "INTR") continue; // Accrued/Taxabled interest
								if (bankTransactionCodeDomnCd == "SECU") continue;
								if (bankTransactionCodeDomnCd == "PMNT" && bankTransactionCodeDomnFmlyCd == "CNTR") continue; // Contra entry
								if (bankTransactionCodeDomnCd == "PMNT" && bankTransactionCodeDomnFmlyCd == "CCRD") continue; // Card payment
								if (bankTransactionCodeDomnCd == "PMNT" && bankTransactionCodeDomnFmlyCd == "MDOP") continue; // EWL - Clearingpayment from Eurogiro and OCRA counters
								if (bankTransactionCodeDomnCd == "PMNT" && bankTransactionCodeDomnFmlyCd == "ICDT") continue; // EWL - Transfer payment
								if (bankTransactionCodeDomnCd == "PMNT" && bankTransactionCodeDomnFmlyCd == "RCCN") continue; // EWL - Returnes, Repaid
								if (bankTransactionCodeDomnCd == "PMNT" && bankTransactionCodeDomnFmlyCd == "LBOX") continue; // Payments via lockbox
								if (bankTransactionCodeDomnCd == "PMNT" && bankTransactionCodeDomnFmlyCd == "ICHQ") continue; // EWL - Cheque
								if (bankTransactionCodeDomnCd == "ACMT" && bankTransactionCodeDomnFmlySubFmlyCd == "INTR") continue; // Accrued/Taxabled interest
								// These family codes are skipped whatever their domain.
								if (bankTransactionCodeDomnFmlyCd == "MCRD") continue; // Card payment from OCRA counter
								if (bankTransactionCodeDomnFmlyCd == "ICCN") continue; // EWL - Credit to payment service provider
								if (bankTransactionCodeDomnCd == "LDAS") continue; // Loan administration
								if (bankTransactionCodeDomnCd == "FORX") continue; // Foreign exchange
								if (bankTransactionCodeDomnCd == "TRAD") continue; // Documentary letter of credit
								if (bankTransactionCodeDomnFmlyCd == "OPCL") continue; // Opning and closing

								// Whatever remains must pair a domain of PMNT, NTAV, ACMT, CAMT or
								// XTND with a family of RCDT, NTAV, RRCT, OTHR or MCOP, otherwise
								// the whole read fails. Example: PMNT/RCDT passes; CAMT/MCOP with
								// sub-family INTR was already skipped, while CAMT/MCOP with
								// another sub-family passes; PMNT/ICDT never reaches this check.
								if (!((bankTransactionCodeDomnCd == "PMNT" || bankTransactionCodeDomnCd == "NTAV" || bankTransactionCodeDomnCd == "ACMT" || bankTransactionCodeDomnCd == "CAMT" || bankTransactionCodeDomnCd == "XTND") && (bankTransactionCodeDomnFmlyCd == "RCDT" || bankTransactionCodeDomnFmlyCd == "NTAV" || bankTransactionCodeDomnFmlyCd == "RRCT" || bankTransactionCodeDomnFmlyCd == "OTHR" || bankTransactionCodeDomnFmlyCd == "MCOP")))
									throw new Exception($"Unknown domain code {bankTransactionCodeDomnCd} and domain family code {bankTransactionCodeDomnFmlyCd}");

								// The proprietary code counts as a KID only when it is longer than
								// three characters and its control digit validates. A longer value
								// that fails becomes the payment Text instead, and any value is
								// still kept in Camt054ThirdPartyPaymentCode.
								string kid = bankTransactionCode?.Element(_ns + "Prtry").GetElementValue("Cd", _ns);
								bool isKid = kid != null && kid.Length > 3 && Kid.IsValidControlDigit(kid);

								// Template for the entry's details; it is never added itself.
								// Number combines report sequence and entry reference: sequence 12
								// and NtryRef digits 45 give 12 * 1000 + 45 = 12045, and then
								// Max(1) is applied. Amount falls back to 0 when parsing Amt
								// yields null, because ?? applies after the multiplication.
								CreditorPayment invoicePayment = new CreditorPayment
								{
									CreditorBankAccountNumber = notificationAccountOwner.BankAccount.AccountNumber,
									Number = ((ntfctnElctrncSeqNb * 1000 ?? 0) + ntryRefNumberPart).Max(1),
									VoucherType = VoucherType.Payment,
									Date = ntryValDt ?? ntryBookgDt ?? DateTime.Today,
									Amount = amountSign * StringExtensions.ToDecimalNullable(transaction.GetElementValue("Amt", _ns), CultureInfo.InvariantCulture) ?? 0,
									Currency = transaction.Element(_ns + "Amt")?.GetAttributeValue("Ccy"),
									Creditor = notificationAccountOwner,
									Properties = new Dictionary<string, string>
									{
										{ "CreditorName", notificationAccountOwner.Name },
										{ "CreditorAddress", notificationAccountOwner.Address.ToString() },
										{ "EndToEndReference", null }, // Depricated as of februar 2013
										{ "ValueDate", ntryValDt?.ToString(CultureInfo.InvariantCulture) },
										{ "BookedDate", ntryBookgDt?.ToString(CultureInfo.InvariantCulture) },
										{ "BkToCstmrDbtCdtNtfctn.Rpt.Id", ntfctnId },
										{ "ArchiveReference", transaction.GetElementValue("AcctSvcrRef", _ns) },
										{ "CreditorBankAccountIban", notificationAccountOwner.BankAccount.Iban },
										{ "CamtDomainCode", bankTransactionCodeDomnCd},
										{ "CamtDomainFamilyCode", bankTransactionCodeDomnFmlyCd},
										{ "CamtDomainSubFamilyCode", bankTransactionCodeDomnFmlySubFmlyCd},
										{ "Camt054ReportSequenceNumber", ntfctnElctrncSeqNb?.ToString(CultureInfo.InvariantCulture)},
										{ "Camt054EntrySequenceNumber", ntryRef},
										{ "IsInternalBankTransaction", (bankTransactionCodeDomnCd == "PMNT" && bankTransactionCodeDomnFmlyCd == "RCDT" && bankTransactionCodeDomnFmlySubFmlyCd == "OTHR").ToInvariantCultureString() },
										{ "Camt054ThirdPartyPaymentCode", kid }, // Some creditors/banks use this tag very incorrect and use for structured payment ID and other things. Might require a better solution when we arrive to these banks
										{ "SourceFileHash", sourceHash }
									},
									Kid = isKid ? kid : null,
									Text = !isKid && kid != null && kid.Length > 3 ? kid : null
								};

								if (transactionDetails != null)
								{
									// Each TxDtls becomes at least one payment, unless structured
									// remittance splits its whole amount away.
									foreach (XElement transactionDetail in transactionDetails.Descendants(_ns + "TxDtls"))
									{
										try
										{
											// A deep clone keeps edits to one detail, such as Text
											// appends and property overwrites, from leaking into
											// the template or into sibling details.
											CreditorPayment tempPayment = invoicePayment.DeepClone();

											// A fresh GUID makes each synchronization reference
											// unique even when several details share the same
											// Number.
											tempPayment.SynchronizationReference = $"iizy-CAMT054-{tempPayment.NumberFormatted}-{Guid.NewGuid()}";
											tempPayment.Properties["Camt054.TransactionDetailsGuid"] = Guid.NewGuid().ToString();
											// Overwrites the null placeholder set on the template
											// with the detail's own end-to-end id.
											tempPayment.Properties["EndToEndReference"] = transactionDetail.Element(_ns + "Refs").GetElementValue("EndToEndId", _ns); // We don't know if the value is trustworthy yet

											var transactionDetailRmtInf = transactionDetail.Element(_ns + "RmtInf");
											// Unstructured
											var transactionDetailRmtInfUstrd = transactionDetailRmtInf?.Elements(_ns + "Ustrd")?.Select(u => u.Value) ?? new string[0];
											// Multiple Ustrd lines are joined with newlines and
											// appended to any Text inherited from the proprietary
											// code, followed by AddtlTxInf.
											string ustrd = string.Join(Environment.NewLine, transactionDetailRmtInfUstrd);
											tempPayment.Text = tempPayment.Text.Append(ustrd, null, true).Append(transactionDetail.GetElementValue("AddtlTxInf", _ns), null, true);

											XElement transactionDetailAmtDtls = transactionDetail.Element(_ns + "AmtDtls");

											XElement transactionDetailAmtDtlsTxAmt = transactionDetailAmtDtls?.Element(_ns + "TxAmt");
											int transferAmountSign = amountSign;
											// TxAmt replaces the entry amount but keeps the
											// entry's sign: a credit entry with TxAmt 100 gives
											// -100. The currency then comes from TxAmt alone.
											if (transactionDetailAmtDtlsTxAmt != null)
											{
												XElement transactionDetailAmtDtlsTxAmtAmt = transactionDetailAmtDtlsTxAmt?.Element(_ns + "Amt");
												decimal? transferAmount = transactionDetailAmtDtlsTxAmtAmt != null ? StringExtensions.ToDecimal(transactionDetailAmtDtlsTxAmtAmt.Value, CultureInfo.InvariantCulture) : (decimal?)null;

												tempPayment.Amount = transferAmountSign * transferAmount ?? 0;
												tempPayment.Currency = transactionDetailAmtDtlsTxAmtAmt?.GetAttributeValue("Ccy");
											}
											// Without amount details the entry's own amount and currency stay.
											else if (transactionDetailAmtDtls?.Element(_ns + "PrtryAmt") != null)
											{
												XElement transactionDetailAmtDtlsPrtryAmt = transactionDetailAmtDtls?.Element(_ns + "PrtryAmt");
												XElement transactionDetailAmtDtlsPrtryAmtAmt = transactionDetailAmtDtlsPrtryAmt?.Element(_ns + "Amt");

												decimal? transferAmount = transactionDetailAmtDtlsPrtryAmtAmt != null ? StringExtensions.ToDecimal(transactionDetailAmtDtlsPrtryAmtAmt.Value, CultureInfo.InvariantCulture) : (decimal?)null;

												// The transaction detail overrides the original amount pre negation defined by the notification entry
												string detailAmountProprietaryAmountType = transactionDetailAmtDtlsPrtryAmt.GetElementValue("Tp", _ns);
												// Here the sign comes from the proprietary amount
												// type instead of the entry indicator, so a DBIT
												// detail inside a credit entry gives a positive
												// amount; an unknown type aborts the read.
												if (detailAmountProprietaryAmountType == "DBIT")
													transferAmountSign = 1;
												else if (detailAmountProprietaryAmountType == "CRDT")
													transferAmountSign = -1;
												else
													throw new Exception($"Unknown credit/debit indicator: {detailAmountProprietaryAmountType}");

												tempPayment.Amount = transferAmountSign * transferAmount ?? 0;
												tempPayment.Currency = transactionDetailAmtDtlsPrtryAmtAmt?.GetAttributeValue("Ccy");
											}

											// The instructed amount is only recorded as
											// OriginalAmount and OriginalCurrency; it never
											// changes Amount.
											XElement transactionDetailAmtDtlsInstdAmt = transactionDetailAmtDtls?.Element(_ns + "InstdAmt");
											if (transactionDetailAmtDtlsInstdAmt != null)
											{
												XElement transactionDetailAmtDtlsInstdAmtAmt = transactionDetailAmtDtlsInstdAmt.Element(_ns + "Amt");
												tempPayment.AddToProperties("OriginalAmount", transactionDetailAmtDtlsInstdAmtAmt != null ? StringExtensions.ToDecimal(transactionDetailAmtDtlsInstdAmtAmt.Value, CultureInfo.InvariantCulture) : (decimal?)null);
												tempPayment.AddToProperties("OriginalCurrency", transactionDetailAmtDtlsInstdAmtAmt?.GetAttributeValue("Ccy"));
											}

											XElement transactionDetailChrgs = transactionDetail?.Element(_ns + "Chrgs");
											// Charges are recorded as properties only and are not
											// deducted from Amount.
											if (transactionDetailChrgs != null)
											{
												XElement transactionDetailAmtDtlsPrtryAmt = transactionDetailChrgs.Element(_ns + "Amt");
												tempPayment.AddToProperties("CostsOwnBank", transactionDetailAmtDtlsPrtryAmt != null ? StringExtensions.ToDecimal(transactionDetailAmtDtlsPrtryAmt.Value, CultureInfo.InvariantCulture) : (decimal?)null);
												tempPayment.AddToProperties("CostsOwnBankCurrency", transactionDetailAmtDtlsPrtryAmt?.GetAttributeValue("Ccy"));
											}

											XElement transactionDetailRltdPties = transactionDetail?.Element(_ns + "RltdPties");

											// Only an Othr identifier on the debtor account is
											// read; a debtor account given only as an IBAN leaves
											// BankAccountNumber null.
											tempPayment.BankAccountNumber = transactionDetailRltdPties?.Element(_ns + "DbtrAcct")?.Element(_ns + "Id")?.Element(_ns + "Othr")?.GetElementValue("Id", _ns);

											tempPayment.AddToPropertiesIfNotNullOrEmpty("Camt054.CdtrAcct.Scheme", transactionDetailRltdPties?.Element(_ns + "CdtrAcct")?.Element(_ns + "Id")?.Element(_ns + "Othr")?.Element(_ns + "SchmeNm")?.GetElementValue("Prtry", _ns), true);

											XElement transactionDetailRltdPtiesDbtr = transactionDetailRltdPties?.Element(_ns + "Dbtr");
											if (transactionDetailRltdPtiesDbtr != null)
											{
												XElement transactionDetailRltdPtiesDbtrPstlAdr = transactionDetailRltdPtiesDbtr.Element(_ns + "PstlAdr");

												// Address lines are first joined with newlines and
												// then split again below, so the first line ends up
												// in Address1 and the rest in Address2.
												tempPayment.Debtor = new Debtor
												{
													Name = transactionDetailRltdPtiesDbtr.GetElementValue("Nm", _ns),
													Address = transactionDetailRltdPtiesDbtrPstlAdr == null ? null : new Address
													{
														Address1 = string.Join(Environment.NewLine, transactionDetailRltdPtiesDbtrPstlAdr.Elements(_ns + "AdrLine").Select(x => x.Value)),
														ZipCode = transactionDetailRltdPtiesDbtrPstlAdr.GetElementValue("PstCd", _ns),
														City = transactionDetailRltdPtiesDbtrPstlAdr.GetElementValue("TwnNm", _ns)
													}
												};

												// Runs only when there are two or more lines; a
												// single line stays in Address1 and Address2 is left
												// unset.
												if (tempPayment.Debtor.Address?.Address1?.Split(Environment.NewLine) is string[] debtorAddressLines && debtorAddressLines.Length > 1)
												{
													(tempPayment.Debtor.Address ?? throw new Exception("Address was not set on transactionPayment.Debtor")).Address1 = debtorAddressLines.First();
													tempPayment.Debtor.Address.Address2 = string.Join(Environment.NewLine, debtorAddressLines.Skip(1));
												}
												
												// A debtor without a name takes the first address
												// line as its name, and the remaining lines shift
												// up. Example: lines Acme, Street 1, 0150 City with
												// no Nm give Name Acme, Address1 Street 1, Address2
												// 0150 City.
												if (tempPayment?.Debtor?.Address != null && string.IsNullOrEmpty(tempPayment.Debtor.Name) && !string.IsNullOrEmpty(tempPayment.Debtor.Address.Address1))
												{
													tempPayment.Debtor.Name = tempPayment.Debtor.Address.Address1;
													tempPayment.Debtor.Address.Address1 = null;

													if (!string.IsNullOrEmpty(tempPayment.Debtor.Address.Address2))
													{
														//split address if more than one line
														string[] debtorAdressLines = tempPayment.Debtor.Address.Address2.Split(Environment.NewLine);
														tempPayment.Debtor.Address.Address1 = debtorAdressLines.First();
														tempPayment.Debtor.Address.Address2 = string.Join(Environment.NewLine, debtorAdressLines.Skip(1));
													}
												}
											}

											// Holds the payments split off from this detail's
											// structured remittance blocks; they are added after
											// the detail's own payment.
											List<CreditorPayment> additionalPaymentsFromStructuredInfo = new List<CreditorPayment>();

											if (transactionDetailRmtInf != null)
											{
												// Each Strd block is handled in order, and each one
												// sees tempPayment as the earlier blocks left it,
												// including a reduced Amount and any Text, Kid or
												// InvoiceNumber set on it.
												foreach (XElement transactionDetailRmtInfStrd in transactionDetailRmtInf.Elements(_ns + "Strd"))
												{
													// These three variables all refer to the same Strd
													// element; only the child element read from each one
													// differs.
													XElement transactionDetailRmtInfStrdRfrdDocInf = transactionDetailRmtInfStrd;
													var alternativeInvoiceNumber = transactionDetailRmtInfStrdRfrdDocInf?.Element(_ns + "RfrdDocInf")?.GetElementValue("Nb", _ns);
													XElement transactionDetailRmtInfStrdCdtrRefInf = transactionDetailRmtInfStrd;
													var alternativeRef = transactionDetailRmtInfStrdCdtrRefInf?.Element(_ns + "CdtrRefInf")?.GetElementValue("Ref", _ns);
													XElement transactionDetailRmtInfStrdAddtlRmtInf = transactionDetailRmtInfStrd;
													var alternativeAdditionalRemittanceInfo = transactionDetailRmtInfStrdAddtlRmtInf?.GetElementValue("AddtlRmtInf", _ns);

													var transactionDetailRmtInfStrdRfrdDocAmt = transactionDetailRmtInfStrd?.Element(_ns + "RfrdDocAmt");
													var transactionDetailRmtInfStrdRmtdAmt = transactionDetailRmtInfStrdRfrdDocAmt?.Element(_ns + "RmtdAmt");
													var transactionDetailRmtInfStrdCdtNoteAmt = transactionDetailRmtInfStrdRfrdDocAmt?.Element(_ns + "CdtNoteAmt");

													// A remitted amount is negated and a credit-note
													// amount is used as is. RmtdAmt takes priority when
													// both are present, and with neither the amount is
													// null and no split happens.
													var alternativeAmountIsInverted = transactionDetailRmtInfStrdRmtdAmt != null;
													var alternativeAmount = alternativeAmountIsInverted
														? -StringExtensions.ToDecimal(transactionDetailRmtInfStrdRmtdAmt.Value, CultureInfo.InvariantCulture)
														: transactionDetailRmtInfStrdCdtNoteAmt != null ? StringExtensions.ToDecimal(transactionDetailRmtInfStrdCdtNoteAmt.Value, CultureInfo.InvariantCulture) : (decimal?)null;

													// Inverted amounts are apparently negative by default in payment files
													var alternativeCurrency = (transactionDetailRmtInfStrdRmtdAmt ?? transactionDetailRmtInfStrdCdtNoteAmt)?.GetAttributeValue("Ccy");

													// A block with no invoice number, reference or
													// additional info is ignored entirely, even if it
													// carries an amount.
													if (!StringExtensions.IsNullOrWhiteSpace(alternativeInvoiceNumber) || !StringExtensions.IsNullOrWhiteSpace(alternativeRef) || alternativeAdditionalRemittanceInfo.IsNotNullOrEmpty())
													{
														CreditorPayment additionalPayment = null;

														// A split needs the block's currency to equal the
														// detail's current currency. Example: detail Amount
														// -1000 with RmtdAmt 400 gives alternativeAmount
														// -400, so the detail drops to -600 and a clone with
														// -400 is added; a second block with RmtdAmt 600
														// brings the detail to 0.
														if (tempPayment.Currency == alternativeCurrency && alternativeAmount != null)
														{
															tempPayment.Amount -= alternativeAmount.Value; //subtract the amount from the parent payment. Also done at end of method 

															// The clone is taken after the subtraction, so it
															// inherits the detail's current state, then gets its
															// own reference with a p marker and the block's
															// amount.
															additionalPayment = tempPayment.DeepClone(); //create a new payment from the template payment
															additionalPayment.SynchronizationReference = $"iizy-CAMT054-p{additionalPayment.NumberFormatted}-{Guid.NewGuid()}";
															additionalPayment.Amount = alternativeAmount.Value;
															additionalPaymentsFromStructuredInfo.Add(additionalPayment); //and so an additional payment entry is created to emulate a partial payment.
														}

														// Identifiers go to the split-off payment when this
														// block created one, otherwise to the detail itself.
														if (alternativeInvoiceNumber.IsNotNullOrEmpty())
														{
															(additionalPayment ?? tempPayment).InvoiceNumber = alternativeInvoiceNumber;
														}

														// A reference that passes the control-digit check
														// becomes the Kid directly. Otherwise its last
														// slash-separated segment, cut to its last 15
														// characters, is tried if it is longer than four
														// characters, and only after that is the raw
														// reference used as text.
														if (alternativeRef.IsNotNullOrEmpty() && Kid.IsValidControlDigit(alternativeRef))
														{
															(additionalPayment ?? tempPayment).Kid = alternativeRef;
														}
														else if (alternativeRef.IsNotNullOrEmpty())
														{
															var alternativeRefShortened = alternativeRef != null ? string.Concat(alternativeRef.Split("/").Last().TakeLast(15)) : null;
															if (alternativeRefShortened?.Length > 4 && Kid.IsValidControlDigit(alternativeRefShortened))
															{
																(additionalPayment ?? tempPayment).Kid = alternativeRefShortened;
															}
															else if (additionalPayment == null)
															{
																// Without a split the reference is appended to the
																// existing text; a split-off payment has its Text
																// replaced instead.
																tempPayment.Text = tempPayment.Text.Append(alternativeRef, null, true);
															}
															else
															{
																additionalPayment.Text = alternativeRef;
															}
														}
														else if (alternativeAdditionalRemittanceInfo.IsNotNullOrEmpty())
														{
															// Additional remittance info is used only when no
															// reference is present, and it follows the same
															// append-or-replace rule.
															if (additionalPayment == null)
															{
																tempPayment.Text = tempPayment.Text.Append(alternativeAdditionalRemittanceInfo, null, true);
															}
															else
															{
																additionalPayment.Text = alternativeAdditionalRemittanceInfo;
															}
														}
													}
												}
											}

											// The detail's own payment is dropped only when splits
											// exist and they used up its whole amount; a nonzero
											// remainder is kept as a separate payment.
											if (!additionalPaymentsFromStructuredInfo.Any() || tempPayment.Amount != 0)
											{
												invoicePayments.Add(tempPayment);
											}

											invoicePayments.AddRange(additionalPaymentsFromStructuredInfo);
										}
										catch (Exception ex)
										{
											// Wraps any failure in this detail with the entry
											// reference; the outer catch wraps it again with the
											// entry XML.
											throw new Exception("Failed to read at entry sequence number " + ntryRef, ex);
										}
									}
								}
							}
							catch (Exception ex)
							{
								// Any exception stops the whole read, and no partial result is
								// returned, because the list is only returned after all reports
								// finish.
								throw new Exception("Failed to read the following entry" + Environment.NewLine + transaction, ex);
							}
						}
					}
				}

				//serialize the invoice payment as Json and store it in the Json property
				return invoicePayments.Select(p => SerializeCreditorPaymentJson(FixEncoding(p)));
			}
		}

		/// <summary>
		/// Applies the character replacement to the debtor's name, both address lines and city; the
		/// zip code, creditor data and Text are left as parsed.
		/// </summary>
		private static CreditorPayment FixEncoding(CreditorPayment creditorPayment)
		{
			if (creditorPayment.Debtor != null)
			{
				creditorPayment.Debtor.Name = FixEncoding(creditorPayment.Debtor.Name);
				if (creditorPayment.Debtor.Address != null)
				{
					creditorPayment.Debtor.Address.Address1 = FixEncoding(creditorPayment.Debtor.Address.Address1);
					creditorPayment.Debtor.Address.Address2 = FixEncoding(creditorPayment.Debtor.Address.Address2);
					creditorPayment.Debtor.Address.City = FixEncoding(creditorPayment.Debtor.Address.City);
				}
			}

			return creditorPayment;
		}

		/// <summary>
		/// Serializes the payment before adding CreditorPaymentJson, so the stored JSON holds every
		/// other property but not, on the first run, itself.
		/// </summary>
		private static CreditorPayment SerializeCreditorPaymentJson(CreditorPayment creditorPayment)
		{
			string creditorPaymentJson = JsonConvert.SerializeObject(creditorPayment);
			creditorPayment.AddToProperties("CreditorPaymentJson", creditorPaymentJson);

			return creditorPayment;
		}

		private static string FixEncoding(string input)
		{
			if (input == null) return null;
			// Replaces @, # and $ with Ø, Æ and Å, in that order, and passes null through as null.
			return input.ReplaceAll("@", "Ø").ReplaceAll("#", "Æ").ReplaceAll("$", "Å");
		}
	}
}
