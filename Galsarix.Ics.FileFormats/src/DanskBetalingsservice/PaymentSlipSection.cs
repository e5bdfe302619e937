/*
 * Holds one payment-slip section: its start record, the payment-slip records read while it was
 * open, and the end record that DanishPaymentFile sets when the section closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galsarix.Ics.FileFormats.DanskBetalingsservice.Records;

namespace Galsarix.Ics.FileFormats.DanskBetalingsservice
{
    class PaymentSlipSection : IPaymentSection
    {



        internal PaymentSlipSection(PaymentSlipSectionStartRecord startRecord)
        {
            if (startRecord == null) throw new ArgumentNullException(nameof(startRecord));
            this.SectionStartRecord = startRecord;
            this.Records = new List<IPaymentSlipRecord>();

        }

        public PaymentSlipSectionStartRecord SectionStartRecord { get; private set; }

        public ISectionEndRecord SectionEndRecord { get; set; }

        public List<IPaymentSlipRecord> Records { get; set; }

        /// <summary>
        /// Builds a new array on each call, so an array taken earlier does not include records
        /// added after it.
        /// </summary>
        IEnumerable<IDanishPaymentFileRecord> IPaymentSection.Records => Records.Cast<IDanishPaymentFileRecord>().ToArray();

        ISectionStartRecord IPaymentSection.SectionStartRecord => this.SectionStartRecord;
    }
}
