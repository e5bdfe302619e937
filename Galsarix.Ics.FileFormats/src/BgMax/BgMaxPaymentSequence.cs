/*
 * Ties one opening record, its payment-type records in write order, and an end record into a
 * sequence. The opening record is required, while the end record may be null and set later.
 */
using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.BgMax {
    public class BgMaxPaymentSequence {
        public BgMaxPaymentSequence(BgMaxSequenceOpeningRecord openingRecord, BgMaxSequenceEndRecord endRecord = null) {
            OpeningRecord = openingRecord ?? throw new ArgumentNullException(nameof(openingRecord));
            EndRecord = endRecord;

            PaymentRecords = new List<BgMaxPaymentRecordBase>();
        }

        public BgMaxSequenceOpeningRecord OpeningRecord { get; }

        public List<BgMaxPaymentRecordBase> PaymentRecords { get; }

        public BgMaxSequenceEndRecord EndRecord { get; set; }
    }
}
