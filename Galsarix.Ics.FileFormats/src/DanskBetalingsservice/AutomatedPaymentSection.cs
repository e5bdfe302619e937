/*
 * Holds one automated-payment section: its start record, the records read while it was open, and
 * its end record. DanishPaymentFile fills in the records and the end record as it reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Galsarix.Ics.FileFormats.DanskBetalingsservice.Records;

namespace Galsarix.Ics.FileFormats.DanskBetalingsservice
{
    class AutomatedPaymentSection : IPaymentSection
    {
        internal AutomatedPaymentSection(AutomatedPaymentsSectionStartRecord startRecord)
        {
            if (startRecord == null) throw new ArgumentNullException(nameof(startRecord));
            this.SectionStartRecord = startRecord;
            this.Records = new List<IAutomatedPaymentRecord>();
        }

        public AutomatedPaymentsSectionStartRecord SectionStartRecord { get; private set; }

        public ISectionEndRecord SectionEndRecord { get; set; }

        public List<IAutomatedPaymentRecord> Records { get; set; }

        /// <summary>
        /// Returns a new array on each call, so an array taken earlier does not include records
        /// added after it.
        /// </summary>
        IEnumerable<IDanishPaymentFileRecord> IPaymentSection.Records => Records.Cast<IDanishPaymentFileRecord>().ToArray();

        ISectionStartRecord IPaymentSection.SectionStartRecord => this.SectionStartRecord;

    }

    
}
