/*
 * Models a BgMax file as a start record, an ordered list of payment sequences and an optional end
 * record, and flattens that tree back into record order. The constructor leaves PaymentSequences
 * empty, so callers fill it afterwards. GetRecords walks the tree lazily: the start record, then
 * for each sequence its opening record, each payment record followed by its extra reference,
 * payment information, name, address and organisation number records, then the sequence end
 * record, and last the file end record if one is set.
 */
using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.BgMax
{
    public class BgMaxFile
    {
        public BgMaxFile(BgMaxStartRecord startRecord, BgMaxEndRecord endRecord = null)
        {
            StartRecord = startRecord ?? throw new ArgumentNullException(nameof(startRecord));
            EndRecord = endRecord;
            PaymentSequences = new List<BgMaxPaymentSequence>();
        }

        public BgMaxStartRecord StartRecord { get; }

        public List<BgMaxPaymentSequence> PaymentSequences { get; }

        public BgMaxEndRecord EndRecord { get; set; }

        /// <summary>
        /// This is an iterator, so the null checks below run on the first MoveNext, not when
        /// GetRecords is called.
        /// </summary>
        public IEnumerable<BgMaxRecord> GetRecords()
        {
            if (StartRecord == null) throw new Exception($"{nameof(StartRecord)} was null");
            if (PaymentSequences == null) throw new Exception($"{nameof(PaymentSequences)} was null");

            yield return StartRecord;

            foreach (var paymentSequence in PaymentSequences)
            {
                yield return paymentSequence.OpeningRecord;

                foreach (var paymentRecord in paymentSequence.PaymentRecords)
                {
                    yield return paymentRecord;

                    // Child collections and single child records that are null are skipped instead
                    // of yielded.
                    if (paymentRecord.ExtraReferenceNumberRecords != null)
                        foreach (var extraReferenceNumberRecord in paymentRecord.ExtraReferenceNumberRecords)
                            yield return extraReferenceNumberRecord;

                    if (paymentRecord.PaymentInformationRecords != null)
                        foreach (var paymentInformationRecord in paymentRecord.PaymentInformationRecords)
                            yield return paymentInformationRecord;

                    if (paymentRecord.NameRecord != null) yield return paymentRecord.NameRecord;

                    if (paymentRecord.Address1Record != null) yield return paymentRecord.Address1Record;

                    if (paymentRecord.Address2Record != null) yield return paymentRecord.Address2Record;

                    if (paymentRecord.OrganisationNumberRecord != null) yield return paymentRecord.OrganisationNumberRecord;
                }

                yield return paymentSequence.EndRecord;
            }

            // The file end record is optional, so a file built without one yields only the records
            // before it.
            if (EndRecord != null) yield return EndRecord;
        }
    }
}
