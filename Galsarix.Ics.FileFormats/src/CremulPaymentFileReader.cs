/*
 * Parses a CREMUL payment message, read as Windows-1252 text, into CreditorPayment objects.
 * ReadCremulFile first checks that the UNH header names CREMUL, then walks the segments in order.
 * LIN opens a creditor block and validates the previous block's total, SEQ opens a payment, and
 * FII, DTM, MOA, DOC, NAD, RFF and FTX fill in the current payment. ReturnPayment moves a finished
 * payment into Payments, stamping it with a running number and the block's GUID, and it adds the
 * amount to the block and document sums that are checked against MOA totals. These sums live in
 * instance fields between segments and are reset at the end of each read, except for the payment
 * counter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Globalization;
using System.Text;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [FileFormatType(FileFormatType.CommaSeparatedValues)]
    public class CremulPaymentFileReader : EdiFactFileReader, IInvoiceFileReader
    {
        /// <summary>
        /// Fallback currency for a payment MOA that has neither its own currency nor a block-level
        /// one; after it, GetValueOrDefault falls back to "NOK".
        /// </summary>
        public string DefaultCurrency { get; set; }

        /// <summary>
        /// Filled during ReadCremulFile and set to null again once its contents are handed back, so
        /// it holds data only while a read is running.
        /// </summary>
        public List<CreditorPayment> Payments { get; private set; }

        /// <summary>
        /// Recreated at the start of each ReadCremulFile call, so it holds only the warnings from
        /// the latest file.
        /// </summary>
        public List<Warning> Warnings { get; private set; }

        /// <summary>
        /// Also recreated on each call; ReturnPayment adds an entry here for every emitted payment
        /// whose amount is 0.
        /// </summary>
        public List<Warning> InformationMessages { get; private set; }
        
        /// <summary>
        /// Set by a payment MOA with qualifier 98. While it is non-null, ReturnPayment adds emitted
        /// amounts into _documentAmount, and EndOfDocument compares the two and clears them.
        /// </summary>
        private decimal? _expectedDocumentAmount;
        private decimal _documentAmount;
        
        /// <summary>
        /// Expected total of the current LIN block, taken from a MOA that comes before the block's
        /// first SEQ. A value of 0 or null means the block's sum cannot be validated.
        /// </summary>
        private decimal? _expectedSegmentAmount;
        private decimal _segmentAmount;
        /// <summary>
        /// All payments emitted within one LIN block share this value in their CremulSegmentGuid
        /// property; each LIN makes a new one.
        /// </summary>
        private Guid _segmentGuid = Guid.NewGuid();
        /// <summary>
        /// Number of the latest LIN, used only in warning texts.
        /// </summary>
        private long _segmentNumber;

        /// <summary>
        /// Today's yyMMdd value times 10000, fixed when the reader is built. Payment numbers are
        /// this seed plus a counter; for example, a yyMMdd value of 123456 gives the seed
        /// 1234560000 and the first number 1234560001.
        /// </summary>
        private readonly long _numberSeed = Convert.ToInt64(DateTime.Today.ToString("yyMMdd"), CultureInfo.InvariantCulture) * 10000;

        /// <summary>
        /// Reads the whole stream, splits it on the inherited SegmentTerminator and numbers the
        /// segments from 1. ReadDeclaration receives the full text before any of the inherited
        /// separators are used. Payments come back in the order they were emitted.
        /// </summary>
        public IEnumerable<ICreditorPayment> ReadCremulFile(Stream stream)
        {
            Warnings = new List<Warning>();
            InformationMessages = new List<Warning>();

            Payments = new List<CreditorPayment>();
            string text;
            // Disposing the StreamReader also closes the caller's stream.
            using(var sr = new StreamReader(stream, Encoding.GetEncoding(1252)))
            {
                text = sr.ReadToEnd();
            }
            ReadDeclaration(text);
            var lines = text.Split(SegmentTerminator).Select((s,i) => new Line(i+1,s)).ToArray();

            #region Read GIS and UNH
            // Only the first segment that starts with UNH is checked, and this match is
            // case-sensitive, unlike the tag test in the loop.
            string unhSegment = lines.Select(s => s.ToString()).FirstOrDefault(e => e.StartsWith("UNH"));
            if (unhSegment == null)
                throw new Exception("File does not contain message header (UNH), content was: " + Environment.NewLine + text);

            var message = unhSegment.Split(DataElementSeparator);
            // The message type is the first component of the third data element; with the usual +
            // and : separators, UNH+1+CREMUL:D:96A gives CREMUL.
            var messageCode = message[2].Split(ComponentSeparator)[0].ToUpper();
            if (messageCode != "CREMUL")
                throw new Exception("File is not at CREMUL file, was '" + messageCode + "'");
            #endregion Read GIS and UNH

            // Beneficiary account from the latest FII+BF. It is copied into each payment created
            // at SEQ, so it must come before the SEQ segments it applies to.
            string currentAccountNumber = null;

            CreditorPayment currentPayment = null;
            Debtor currentDebtor = null;
            Creditor currentCreditor = null;

            // Currency from the first MOA of a block that comes before any SEQ. It stays null if
            // that MOA has no currency component, and then the next MOA before a SEQ is read for
            // the total as well.
            string segmentDefaultCurrency = null;
            foreach (var line in lines)
            {
                string segment = line.ToString();
                var fieldValues = segment.Split(DataElementSeparator);
                // Tags are upper-cased, so lower-case tags match too.
                string codeIdentification = fieldValues.First().ToUpper();
                if (codeIdentification.Equals("GIS"))
                {
                    if(fieldValues.Length < 2)
                        throw new Exception("GIS must have a processing indicator description code");

                    var processingIndicator = fieldValues[1];
                    // A processing indicator other than 37 only adds a warning, and parsing
                    // continues.
                    if(processingIndicator != "37")
                        Warnings.Add("GIS code was " + processingIndicator + ", expected 37");
                }
                if (codeIdentification.Equals("LIN"))
                {
                    // Closing a block: the pending payment is emitted as final first, so its
                    // amount is part of _segmentAmount before the previous block's total is
                    // compared. Before the first LIN both values are still in their initial state,
                    // so nothing is reported.
                    ReturnPayment(currentPayment, true);
                    _segmentGuid = Guid.NewGuid();
                    if (_expectedSegmentAmount != null && _expectedSegmentAmount != 0)
                    {
                        if (_expectedSegmentAmount != _segmentAmount)
                            Warnings.Add("Sum of payments in segment " + _segmentNumber + " was " + _segmentAmount + ", expected amount was " + _expectedSegmentAmount);
                    }
                    else if (_segmentAmount != 0)
                        Warnings.Add("Could not find the total amount for segment " + _segmentNumber + ", failed to validate. Actual amount was " + _segmentAmount);
                    
                    if(fieldValues.Length < 2)
                        throw new Exception("LIN must have a number");

                    // Convert.ToInt64 throws a FormatException on a non-numeric LIN number.
                    _segmentNumber = Convert.ToInt64(fieldValues[1]);

                    // One Creditor per block, shared by reference by every payment created in it,
                    // and filled in later by NAD+BE.
                    currentCreditor = new Creditor(); // New creditor
                    currentPayment = null;
                    currentDebtor = null;
                    segmentDefaultCurrency = null;
                    // Reset to 0 rather than null, so a block without a total MOA counts as
                    // unvalidated at the next check.
                    _expectedSegmentAmount = 0;
                    _segmentAmount = 0;
                }
                if (codeIdentification.Equals("MOA"))
                {
                    // Before the block's first SEQ, a MOA supplies the expected total and the
                    // default currency. For example, MOA+60:1500,00:NOK with comma as DecimalMark
                    // sets the expected total to -1500.00, because of the sign change in
                    // GetAmount, and the currency to NOK.
                    if (currentPayment == null && segmentDefaultCurrency == null)
                    {
                        var amountParts = fieldValues[1].Split(ComponentSeparator);
                        var typeCode = amountParts[0];
                        if (typeCode == "60" || typeCode == "349")
                            _expectedSegmentAmount = GetAmount(amountParts);
                        else
                            Warnings.Add("Unexpected monetary amount type code qualifier " + typeCode + " when reading default currency and total amount");
                        segmentDefaultCurrency = amountParts.TryGet(2);
                    }
                }
                if (codeIdentification.Equals("SEQ"))
                {
                    // Start new payment, the payment should always be null or dirty
                    ReturnPayment(currentPayment, true);
                    // A fresh Debtor with an empty Address is made for each payment; NAD+PL later
                    // sets its name and address.
                    currentDebtor = new Debtor() { Address = new Address() };
                    currentPayment = new CreditorPayment
                    {
                        VoucherType = VoucherType.Read,
                        Debtor = currentDebtor,
                        Creditor = currentCreditor,
                        CreditorBankAccountNumber = currentAccountNumber,
                        Properties = new Dictionary<string, string>{{"CremulSequenceGuid",Guid.NewGuid().ToString()}},
                        Date = DateTime.Today
                    };
                    // Marks the payment as pending, so the next ReturnPayment emits it even if no
                    // amount was ever set.
                    _paymentDirty = true;
                }
                if (codeIdentification.Equals("FII"))
                {
                    // With OR, the account is stored as the current payment's BankAccountNumber.
                    // With BF, it becomes the CreditorBankAccountNumber for later SEQs. Any other
                    // function aborts the read.
                    string fiFunction = fieldValues.TryGet(1);
                    string accountNumberPart = fieldValues.TryGet(2);
                    string accountNumber = null;
                    if (accountNumberPart != null)
                        accountNumber = accountNumberPart.Split(ComponentSeparator).TryGet(0);

                    if (fiFunction == "OR")
                    {
                        if (currentPayment == null)
                            throw new Exception("Unexpected account when no current payment: " + segment);
                        currentPayment.BankAccountNumber = accountNumber;
                    }
                    else if (fiFunction == "BF")
                    {
                        // A creditor exists only after the first LIN, so a BF account before any
                        // LIN aborts the read.
                        if (currentCreditor == null)
                            throw new Exception("Creditor was null when reading segment: " + segment);
                        // Payments already created keep their earlier account, because the string
                        // is copied at SEQ.
                        currentAccountNumber = accountNumber;
                    }
                    else
                        throw new Exception("Unexpected account type: " + segment);
                }
                // The tags below are ignored until the first SEQ.
                if(currentPayment != null)
                {
                    if (codeIdentification.Equals("DTM"))
                    {
                        if (fieldValues.Length > 1)
                        {
                            var dateElements = fieldValues[1].Split(ComponentSeparator);
                            // A DTM needs at least a type and a value; a third component, if
                            // present, must be format 102.
                            if (dateElements.Length < 2)
                                throw new Exception("Data element does not contain a valid date: " + fieldValues[1]);
                            if (dateElements.Length > 2)
                            {
                                var format = dateElements[2];
                                if (format != "102") // CCYYMMDD  (C=century; CY=year; M=month; D=day)
                                    throw new Exception("Date format " + format + " not supported");
                            }

                            var dateType = dateElements[0];
                            // When parsing yields null, the segment leaves the payment unchanged.
                            var parsedDate = dateElements[1].ParseDateExactNullable("yyyyMMdd", CultureInfo.InvariantCulture);
                            if (parsedDate != null)
                            {
                                var date = parsedDate.Value;
                                // Type 209 always overwrites Date, 202 sets PostingDate only if it
                                // is still null, and 203 always overwrites PostingDate. The Date
                                // fallbacks apply only while Date equals default(DateTime).
                                if (dateType == "209")
                                    currentPayment.Date = date;
                                else if (dateType == "202")
                                {
                                    if(currentPayment.PostingDate == null)
                                        currentPayment.PostingDate = date;
                                    if(currentPayment.Date == default(DateTime))
                                        currentPayment.Date = date;
                                }
                                else if (dateType == "203")
                                {
                                    if (currentPayment.Date == default(DateTime))
                                        currentPayment.Date = date;
                                    currentPayment.PostingDate = date;
                                }
                            }
                        }
                    }
                    if(codeIdentification.Equals("MOA")) //One MOA per segment
                    {
                        var values = fieldValues[1].Split(ComponentSeparator);
                        if (values.Length == 0)
                            throw new Exception("Unexpected amount tag with no data at segment " + line.Number);
                        var monetaryAmountTypeCode = values[0];
                        // A qualifier without a value leaves the amount unchanged.
                        if(values.Length < 2)
                        {
                            if(_noAmountWarningAdded == false)
                            {
                                _noAmountWarningAdded = true;
                            }
                        }
                        else
                        {

                            // For qualifiers 60, 98 and 12, a missing currency is filled through
                            // GetValueOrDefault from the block default, then DefaultCurrency, then
                            // "NOK".
                            if (monetaryAmountTypeCode == "60" || monetaryAmountTypeCode == "98" || monetaryAmountTypeCode == "12")
                            {
                                currentPayment.Currency = values.TryGet(2);
                                if (currentPayment.Currency == null)
                                    currentPayment.Currency = segmentDefaultCurrency.GetValueOrDefault(DefaultCurrency.GetValueOrDefault("NOK"));
                            }
                            if (monetaryAmountTypeCode == "60") //line item amount
                            {
                                SetAmount(currentPayment, segment);
                            }
                            else if (monetaryAmountTypeCode == "98") //non-standard alternative amount
                            {
                                // A 98 amount also becomes the expected document total; a later 98
                                // replaces it.
                                _expectedDocumentAmount = GetAmount(values);
                                SetAmount(currentPayment, segment);
                            }
                            else if (monetaryAmountTypeCode == "12") //transaction value, for tax and commissions
                            {
                                // Qualifier 12 emits a copy of the payment at once and then clears
                                // Kid and Text for the rest of the same SEQ. Because ReturnPayment
                                // also clears the dirty flag, the original is emitted again only
                                // if a later amount sets the flag. Passing reset suppresses the
                                // overwrite warning.
                                SetAmount(currentPayment, segment, true);

                                ReturnPayment(currentPayment, false);
                                currentPayment.Kid = null;
                                currentPayment.Text = null;
                            }
                            else if (monetaryAmountTypeCode == "119")
                            {
                                // Qualifier 119 sets the amount like 60 but leaves the payment's
                                // currency as it is.
                                SetAmount(currentPayment, segment);
                            }
                            else
                                Warnings.Add("Unknown amount type " + monetaryAmountTypeCode + " at " + segment);
                        }
                    }
                        
                    if(codeIdentification.Equals("DOC"))
                    {
                        // Any DOC first marks the payment as a credit note; only codes 380 and 999
                        // clear this, so a too-short DOC leaves it set.
                        currentPayment.CreditNote = true;
                        if(fieldValues.Length > 1)
                        {
                            if (fieldValues[1] == "380" || fieldValues[1] == "999") //380 "Commercial invoice", 999 Invoice?
                                currentPayment.CreditNote = false;
                            else if (fieldValues[1] == "381" || fieldValues[1] == "998") //381 = Credit note
                                currentPayment.CreditNote = true;
                            else
                                Warnings.Add(new Warning("Unexpected document document name code " + fieldValues[1] + " in the following segment" + Environment.NewLine + segment));

                            if (fieldValues.Length > 2)
                            {
                                var reference = fieldValues[2];
                                // If Kid.IsValidControlDigit accepts the reference, it becomes the
                                // Kid; otherwise it is appended to Text.
                                if(Kid.IsValidControlDigit(reference))
                                    currentPayment.Kid = reference;
                                else
                                    currentPayment.Text = currentPayment.Text.Append(reference);
                            }
                        }
                        else
                            Warnings.Add(new Warning("Too short DOC data element, segment was:" + Environment.NewLine + segment));
                    }
                    if(codeIdentification.Equals("NAD")) //Name and Address
                    {
                        if (fieldValues.Length > 2)
                        {
                            var partyQualifier = fieldValues[1];
                            var debtor = currentDebtor;
                            // Element 5 holds the street, 6 the city and 7 the zip code. With : as
                            // component separator, "Street 1:Floor 2:Back" gives Address1 "Street
                            // 1" and Address2 "Floor 2, Back".
                            var address = new Address { City = fieldValues.TryGet(6), ZipCode = fieldValues.TryGet(7) };
                            string addressParts = fieldValues.TryGet(5) ?? "";
                            string[] addressLines =  addressParts.Split(ComponentSeparator);
                            if (partyQualifier == "PL")
                                debtor.Address = address;
                            address.Address1 = addressParts;
                            
                            if(addressLines.Length > 1)
                            {
                                address.Address1 = addressLines[0];
                                address.Address2 = "";
                                for (int i = 1; i < addressLines.Length; i++ )
                                {
                                    if ( !string.IsNullOrEmpty ( address.Address2 ) )
                                        address.Address2 += ", ";
                                    address.Address2 += addressLines[i];
                                }                                    
                            }
                            
                            string name = fieldValues.TryGet(4);
                            // If element 4 is empty and the segment ends before element 5, element
                            // 3 is read as a name followed by address lines. Those lines are
                            // joined with newlines and passed to AddressExtractor, whose result
                            // replaces the address built above.
                            if(string.IsNullOrEmpty ( name ) && fieldValues.Length < 5 && ! string.IsNullOrEmpty ( fieldValues.TryGet ( 3 ) ) )
                            {
                                var nameAndAddress = fieldValues.TryGet(3).Split(ComponentSeparator);
                                name = nameAndAddress.TryGet(0);
                                var addressExtractor = new AddressExtractor();
                                var addressText = string.Join(Environment.NewLine, nameAndAddress.Skip(1).ToArray());
                                address = addressExtractor.Extract ( addressText, false ).AsAddress();
                            }
                            
                            // Only PL and BE are stored, on the debtor and the block's creditor
                            // respectively; other qualifiers except MR add a warning.
                            if(partyQualifier == "PL") // Supplier of goods
                            {
                                currentDebtor.Name = name;
                                currentDebtor.Address = address;
                            }
                            else if(partyQualifier == "BE") // Beneficiary
                            {
                                currentCreditor.Name = name;
                                currentCreditor.Address = address;
                            }
                            else if(partyQualifier != "MR") // MR: representative, ignored
                                Warnings.Add("Unknown party identifier " + partyQualifier);
                        }
                    }
                    if (codeIdentification.Equals("RFF"))
                    {
                        var reference = fieldValues.TryGet(1);
                        if (reference != null)
                        {
                            var referenceParts = reference.Split(ComponentSeparator);
                            // Only references of the form qualifier:value are used. AEK goes into
                            // the payment's properties, ACD becomes DebtorReference, and other
                            // qualifiers are ignored.
                            if(referenceParts.Length > 1)
                            {
                                const string externalOrderNumber = "AEK";
                                const string accountsDebtorDescription = "ACD";
                                switch(referenceParts[0].ToUpper())
                                {
                                    case externalOrderNumber:
                                        currentPayment.Properties = currentPayment.Properties.AddOrCreate("CremulPaymentOrderNumber", referenceParts[1]);
                                        break;
                                    case accountsDebtorDescription:
                                        currentPayment.DebtorReference = referenceParts[1];
                                        break;
                                }
                            }
                        }
                    }
                    if (codeIdentification.Equals("FTX")) // free text is appended to the payment text
                    {
                        // Only qualifiers PMD and AAG contribute, and the text is taken from
                        // element 4.
                        if (fieldValues.TryGet(1) == "PMD" || fieldValues.TryGet(1) == "AAG")
                            currentPayment.Text = currentPayment.Text.Append(fieldValues.TryGet(4));
                    }
                }
            }
            // Emits the last payment and runs the final document check.
            ReturnPayment(currentPayment, true);
            // The last block is validated here, since no further LIN triggers the check.
            if (_expectedSegmentAmount != null && _expectedSegmentAmount != 0)
            {
                if (_expectedSegmentAmount != _segmentAmount)
                    Warnings.Add("Sum of payments in segment " + _segmentNumber + " was " + _segmentAmount + ", expected amount was " + _expectedSegmentAmount);
            }
            else if (_segmentAmount != 0)
                Warnings.Add("Could not find the total amount for segment " + _segmentNumber + ", failed to validate. Actual amount was " + _segmentAmount);
            // Block state is cleared for the next call, but _previousPaymentNumber is not, so
            // numbers keep rising across calls on the same instance.
            _expectedSegmentAmount = null;
            _segmentAmount = 0;
            var result = Payments;
            Payments = null;
            return result.Cast<ICreditorPayment>();
        }

        private bool _paymentDirty;
        private bool _noAmountWarningAdded;

        /// <summary>
        /// Emits the payment only if it is non-null and dirty. Its Amount is added to the block sum
        /// and, while a document total is expected, to the document sum. With isFinal false, a copy
        /// made by ObjectCloner.DeepClone is emitted, and the original Creditor and Debtor objects
        /// are put back on it so the copy keeps sharing them. With isFinal true, EndOfDocument runs
        /// even if nothing was emitted.
        /// </summary>
        private void ReturnPayment(CreditorPayment payment, bool isFinal)
        {
            if (_paymentDirty && payment != null)
            {
                if (_expectedDocumentAmount != null)
                    _documentAmount += payment.Amount;
                _segmentAmount += payment.Amount;

                var returnedPayment = payment;
                if (!isFinal)
                {
                    var creditor = returnedPayment.Creditor;
                    var debtor = returnedPayment.Debtor;
                    returnedPayment = ObjectCloner.DeepClone(returnedPayment);
                    returnedPayment.Creditor = creditor;
                    returnedPayment.Debtor = debtor;
                }

                var number = GetPaymentNumber();
                returnedPayment.NumberFormatted = number;
                // CreditorName is read when the payment is emitted, so a payment emitted before
                // the block's NAD+BE gets the name known at that point.
                returnedPayment.Properties = returnedPayment.Properties.AddOrCreate("CremulPaymentNumber", number).AddOrCreate("CremulSegmentGuid", _segmentGuid.ToString()).AddOrCreate("CreditorName", returnedPayment.Creditor.Name);
                returnedPayment.SynchronizationReference = "iizy-CREMUL-" + Guid.NewGuid();
                
                // A zero amount goes to InformationMessages, not to Warnings.
                if(returnedPayment.Amount == 0)
                    InformationMessages.Add("Amount is 0 on payment from account number " + returnedPayment.BankAccountNumber + " to account " + payment.CreditorBankAccountNumber);
                Payments.Add(returnedPayment);
                // Clearing the flag stops the same payment from being emitted again by the next
                // call.
                _paymentDirty = false;
                _noAmountWarningAdded = false;
            }
            if (isFinal)
                EndOfDocument();
        }

        private long _previousPaymentNumber;

        private string GetPaymentNumber()
        {
            // Pre-increments, so the first number is the seed plus 1.
            return (_numberSeed + ++_previousPaymentNumber).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Called on every final ReturnPayment, so a 98 total is compared at the next SEQ, LIN or
        /// end of file against the amounts emitted since it was set, and then both values are
        /// cleared.
        /// </summary>
        private void EndOfDocument()
        {
            if (_expectedDocumentAmount != null)
            {
                if(_documentAmount != _expectedDocumentAmount)
                    Warnings.Add("Sum of payments in document was " + _documentAmount + ", expected " + _expectedDocumentAmount);
                _expectedDocumentAmount = null;
                _documentAmount = 0;
            }
        }

        /// <summary>
        /// Entry point for IInvoiceFileReader; it returns exactly what ReadCremulFile returns.
        /// </summary>
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            return ReadCremulFile(stream);
        }

        /// <summary>
        /// Takes the second component, replaces DecimalMark with a period, parses it with the
        /// invariant culture and negates the result. With comma as DecimalMark, the parts 60 and
        /// 1234,50 give -1234.50. It throws when the component is missing or not a number.
        /// </summary>
        private decimal GetAmount(IList<string> parts)
        {
			// The sign is changed because the standard differs from BBS for negative amounts
            return -decimal.Parse(parts[1].Replace(DecimalMark, '.'), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Reparses the segment's amount element and stores its absolute value as UnsignedAmount.
        /// Unless reset is set, a different non-zero amount already on the payment only adds a
        /// warning before it is replaced. Any failure is rethrown wrapped, naming the payment and
        /// the segment.
        /// </summary>
        private void SetAmount(CreditorPayment payment, string segment, bool reset = false)
        {
            try
            {
				// Negative amounts: A minus sign (-) is to precede the amount, immediately following the qualifier. This is contradictory to BBS definition, where a minus sign after the amount.
                _paymentDirty = true;
                var amount = Math.Abs(GetAmount(segment.Split(DataElementSeparator)[1].Split(ComponentSeparator)));
                if (!reset && payment.Amount != 0 && amount != Math.Abs(payment.Amount))
                    Warnings.Add("Amount was set to " + amount + " when it already was set to " + payment.Amount + " at " + segment);
                payment.UnsignedAmount = amount;
            }
            catch (Exception exception)
            {
                 throw new Exception("Failed to set amount on " +payment +" at " +segment,exception);
            }
        }
    }
}
