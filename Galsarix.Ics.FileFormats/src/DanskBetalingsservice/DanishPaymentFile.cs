/*
 * Reads a whole delivery into memory in one pass over the typed records from
 * DanishPaymentFileIterator. It sorts them into one delivery start, one delivery end and a list
 * for each kind of section. A local current-section variable works as a small state machine: a
 * section start opens it, payment records must match its kind, and a section end with the same
 * section number closes it. A record out of that order stops reading with an exception.
 */
using Galsarix.Ics.FileFormats.DanskBetalingsservice.Records;
using System;
using System.Collections.Generic;
using System.Text;

namespace Galsarix.Ics.FileFormats.DanskBetalingsservice
{
    class DanishPaymentFile
    {
        

        /// <summary>
        /// Decodes the stream as code page 1252. Disposing the StreamReader at the end also
        /// disposes the caller's stream.
        /// </summary>
        public DanishPaymentFile(System.IO.Stream stream)
        {
            using (var sr = new System.IO.StreamReader(stream, System.Text.Encoding.GetEncoding(1252)))
            {
                Create(sr);
            }
        }
        /// <summary>
        /// The reader is not disposed. The caller keeps ownership, and the reader is read to the
        /// end or up to the first bad record.
        /// </summary>
        public DanishPaymentFile(System.IO.TextReader reader)
        {
            Create(reader);
        }

        private void Create(System.IO.TextReader reader)
        {
            // Every list and delivery property is reset here, so input with no records gives empty
            // lists and leaves both delivery records null.
            this.AutomatedPaymentSections = new List<AutomatedPaymentSection>();
            this.PaymentSlipSections = new List<PaymentSlipSection>();
            this.DeliveryStartRecord = null;
            this.DeliveryEndRecord = null;

            // The iterator parses records lazily while this loop runs. Its errors surface here,
            // already wrapped with the offending raw line.
            var iterator = new DanishPaymentFileIterator(reader);
            IPaymentSection currentPaymentSection = null;

            foreach (var record in iterator)
            {
                if (record is DeliveryStartRecord)
                {
                    if (this.DeliveryStartRecord != null) throw new Exception("Unexpected DeliveryStartRecord");
                    this.DeliveryStartRecord = (DeliveryStartRecord)record;
                }
                else if (record is ISectionStartRecord)
                {
                    // Sections cannot nest: a new start while a section is open throws. Every
                    // start must therefore be followed by its end before the next start.
                    if (currentPaymentSection != null) throw new Exception("Unexpected " + record.GetType().Name + " section start record before current section is ended");
                    if (record is AutomatedPaymentsSectionStartRecord)
                    {
                        currentPaymentSection = new AutomatedPaymentSection((AutomatedPaymentsSectionStartRecord)record);
                        this.AutomatedPaymentSections.Add((AutomatedPaymentSection)currentPaymentSection);
                    }
                    else if (record is PaymentSlipSectionStartRecord)
                    {
                        currentPaymentSection = new PaymentSlipSection((PaymentSlipSectionStartRecord)record);
                        this.PaymentSlipSections.Add((PaymentSlipSection)currentPaymentSection);

                    }
                    else throw new NotSupportedException("Unsupported section start of type " + record.GetType().Name);
                }
                else if (record is IPaymentSlipRecord)
                {
                    // This branch is checked before the automated-payment branch, so a record
                    // implementing both interfaces lands here. It must arrive while a payment-slip
                    // section is open.
                    if (!(currentPaymentSection is PaymentSlipSection paymentSection)) throw new Exception("Unexpected " + record.GetType().Name + " record with no current PaymentSlipSection");
                    paymentSection.Records.Add((IPaymentSlipRecord)record);
                }

                else if (record is IAutomatedPaymentRecord)
                {
                    if (!(currentPaymentSection is AutomatedPaymentSection paymentSection)) throw new Exception("Unexpected " + record.GetType().Name + " record with no current AutomatedPaymentSection");
                    paymentSection.Records.Add((IAutomatedPaymentRecord)record);
                }
                else if (record is ISectionEndRecord)
                {
                    if (currentPaymentSection == null) throw new Exception("Unexpected " + record.GetType().Name + " section end record with no current section");
                    currentPaymentSection.SectionEndRecord = (ISectionEndRecord)record;
                    // A section end is accepted only when its section number equals the start's,
                    // e.g. 211 at both ends of an automated-payment section. A mismatch stops
                    // reading.
                    if (currentPaymentSection.SectionStartRecord.RecordOrSectionNumber != currentPaymentSection.SectionEndRecord.RecordOrSectionNumber) throw new Exception("Different section number between start and end record (" + currentPaymentSection.SectionStartRecord.RecordOrSectionNumber + " and " + currentPaymentSection.SectionEndRecord.RecordOrSectionNumber + ")");
                    // Clearing the current section is what lets the next section start pass the
                    // nesting check.
                    currentPaymentSection = null;
                }
                else if (record is DeliveryEndRecord)
                {
                    if (this.DeliveryEndRecord != null) throw new Exception("Unexpected DeliveryEndRecord");
                    this.DeliveryEndRecord = (DeliveryEndRecord)record;
                }
                else
                {
                    throw new NotSupportedException("Record type " + record.GetType().Name + " is not supported");
                }
            }



        }

        public DeliveryStartRecord DeliveryStartRecord { get; private set; }
        public DeliveryEndRecord DeliveryEndRecord { get; private set; }

        public List<AutomatedPaymentSection> AutomatedPaymentSections { get; private set; }

        public List<PaymentSlipSection> PaymentSlipSections { get; private set; }
    }
}
