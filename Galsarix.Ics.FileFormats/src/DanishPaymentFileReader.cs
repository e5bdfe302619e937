/*
 * Turns a DanishPaymentFile read from a stream into CreditorPayment vouchers, one per payment
 * record. Both Read methods build the file eagerly, but the records are yielded lazily: automated
 * payment sections first, then payment slip sections. Enumeration stops with NotSupportedException
 * when it reaches a payment slip section that carries an address record, after earlier payments
 * have already been yielded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galsarix.Ics.FileFormats.DanskBetalingsservice;
using Galsarix.Ics.FileFormats.DanskBetalingsservice.Records;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats
{
    [Obsolete("Not finished implementation / not used")]
    public class DanishPaymentFileReader : IPaymentFileReader, IInvoiceFileReader, ICreditorPaymentFileReader
    {
        public IEnumerable<IVoucher> Read(Stream stream)
        {
            return ReadPayments(stream);
        }

        IEnumerable<ICreditorPayment> ICreditorPaymentFileReader.Read(Stream stream)
        {
            return ReadPayments(stream);
        }

        private static IEnumerable<ICreditorPayment> ReadPayments(DanishPaymentFile file)
        {
            foreach (var section in file.AutomatedPaymentSections)
            {
                foreach (var record in section.Records)
                {
                    yield return ToPayment(record);
                }
            }
            foreach (var section in file.PaymentSlipSections)
            {
                // SingleOrDefault also throws if a section holds more than one address record.
                var addressInfoRecord = section.Records.OfType<PaymentSlipAddressInformationRecord>().SingleOrDefault();
                if (addressInfoRecord != null)
                {
                    throw new NotSupportedException("Addresses are not yet supported: " + addressInfoRecord.AddressInformation);
                }
                foreach (var record in section.Records.OfType<IPaymentRecord>())
                {
                    yield return ToPayment(record);
                }
            }
        }

        private static CreditorPayment ToPayment(IPaymentRecord record)
        {
            // Each payment is typed as a customer payment. The record's class name is appended to
            // its reference in Text, and the debtor group number becomes the customer group as
            // text.
            return new CreditorPayment
                   {
                       VoucherType = VoucherType.CustomerPayment,
                       Date = record.Date,
                       Amount = record.Amount,
                       Text = record.Reference + " " + record.GetType().Name,
                       Debtor = new Debtor
                                {
                                    Number = record.DebtorNumber,
                                    CustomerGroup = record.DebtorGroupNumber.ToString()
                                }
                   };
        }

        private IEnumerable<ICreditorPayment> ReadPayments(Stream stream)
        {
            return ReadPayments(new DanishPaymentFile(stream));
        }
    }
}
