/*
 * Turns a text reader into a lazy sequence of typed records. Each non-blank line becomes a
 * DanishPaymentFileRecord, and ReadLine picks a wrapper class from its record type and, for types
 * 12 and 42, from the 14–17 span. Nothing is read until enumeration, and the reader is consumed as
 * it goes, so a second enumeration continues from the reader's current position.
 */
using Galsarix.Ics.FileFormats.DanskBetalingsservice.Records;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace Galsarix.Ics.FileFormats.DanskBetalingsservice
{
    class DanishPaymentFileIterator : System.Collections.Generic.IEnumerable<IDanishPaymentFileRecord>
    {
        private readonly TextReader _reader;

        public DanishPaymentFileIterator(TextReader reader)
        {
            _reader = reader;
        }


        public IEnumerator<IDanishPaymentFileRecord> GetEnumerator()
        {



            string line;
            while ((line = this._reader.ReadLine()) != null)
            {
                // Lines that are empty or hold only whitespace are skipped instead of parsed.
                if (string.IsNullOrEmpty(line.Trim())) continue;
                var rec = new DanishPaymentFileRecord(line);

                yield return ReadLine(rec);
            }

        }

        private IDanishPaymentFileRecord ReadLine(DanishPaymentFileRecord rec)
        {
            try
            {
                // The format code check sits inside the try, so a wrong code is reported with the
                // raw line like any other failure.
                if (rec.FormatCode != "BS") throw new Exception("Format code " + rec.FormatCode + " not expected");
                switch (rec.RecordType)
                {
                    case 2: return new DeliveryStartRecord(rec);
                    case 12:
                        {
                            // For record type 12 the span is a section number: 211 opens an
                            // automated-payment section and 215 opens a payment-slip section.
                            switch (rec.RecordOrSectionNumber)
                            {
                                case 211: return new AutomatedPaymentsSectionStartRecord(rec);
                                case 215: return new PaymentSlipSectionStartRecord(rec);
                                default: throw new Exception("Section start number " + rec.RecordOrSectionNumber + " unknown");
                            }
                        }
                    case 42:
                        {
                            // For record type 42 the same span is a transaction code. Only 236 and
                            // 297 produce records; the other listed codes throw
                            // NotSupportedException, and unknown codes throw
                            // NotImplementedException.
                            switch (rec.TransactionCode)
                            {
                                case 236: return new AutomatedPaymentCompletedRecord(rec);
                                case 237: throw new NotSupportedException("Payment rejected is not yet supported");
                                case 238: throw new NotSupportedException("Payment cancellation is not yet supported");
                                case 239: throw new NotSupportedException("Payment charged back is not yet supported");
                                case 297: return new PaymentSlipPaymentCompletedRecord(rec);
                                case 299: throw new NotSupportedException("Payment slip payment charged back is not yet supported");
                                default: throw new NotImplementedException("Transaction code " + rec.TransactionCode + " not implemented");
                            }
                        }
                    case 92: return new SectionEndRecord(rec);
                    case 992: return new DeliveryEndRecord(rec);
                    default: throw new NotSupportedException("Record type " + rec.RecordType + " not supported");
                }
            }
            catch (Exception ex)
            {
                // Every failure is rethrown as a plain Exception that carries the raw line, with
                // the original kept as InnerException. Callers catching NotSupportedException
                // therefore will not catch it directly.
                throw new Exception("Failed to read the following record" + Environment.NewLine + rec.Raw, ex);
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }


    }
}
