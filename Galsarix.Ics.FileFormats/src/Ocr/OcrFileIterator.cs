/*
 * Turns fixed-width OCR text into a lazy sequence of typed record wrappers. Enumeration reads the
 * whole reader and splits it into lines. Each line with format code NY is dispatched on its
 * service code, then its record type, to an As... conversion or a wrapper class. OcrFile,
 * OcrJobsIterator and OcrJobAmountsIterator all consume it. Unknown service and record type
 * combinations throw, while lines with any other format code are skipped without error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Galsarix.Ics.FileFormats.Ocr.Internals;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class OcrFileIterator : IEnumerable<IOcrRecord>
    {
        private readonly TextReader _reader;

        public OcrFileIterator(TextReader reader)
        {
            _reader = reader;
        }

        /// <summary>
        /// Handles input with no line breaks. If the pair NY sits right after the first 80
        /// characters, the text is taken as back-to-back records and cut into 80-character chunks:
        /// 240 characters give three records, and 250 also give three with the last 10 dropped.
        /// Otherwise an empty list is returned, so a single-line input that fails this check,
        /// including one exact 80-character record, yields nothing.
        /// </summary>
        private List<string> HandleSingleLineFile(string line)
        {
            var lines = new List<string>();

            if (line.Length > 80 && line.Substring(80, 2) == "NY")
            {
                lines = new List<string>();

                for (var i = 0; i + 80 <= line.Length; i += 80)
                {
                    lines.Add(line.Substring(i, 80));
                }
            }

            return lines;
        }

        public IEnumerator<IOcrRecord> GetEnumerator()
        {
            // The reader is consumed by ReadToEnd on the first MoveNext, not when the iterator is
            // built. Enumerating the same instance again reads an exhausted reader and yields
            // nothing. Splitting on newline and trimming carriage returns accepts both LF and CRLF
            // endings.
            var lines = _reader.ReadToEnd()
                                .Split('\n')
                                .Select(l => l.Trim('\r'))
                                .ToList();

            // Empty input also reaches this branch as one empty line and yields no records.
            if (lines.Count == 1)
            {
                lines = HandleSingleLineFile(lines.Single());
            }

            // Blank lines are skipped. Any other line must be exactly 80 characters, or the
            // OcrRecord constructor throws and the enumeration ends.
            foreach (var strRecord in lines.Where(l => !l.IsNullOrWhiteSpace()))
            {
                var record = new OcrRecord(strRecord);

                // Records with any format code other than NY are passed over without an error.
                if (record.FormatCode == "NY")
                {
                    switch (record.Service)
                    {
                        // Service 0 is the sending envelope: record type 10 opens it and type 89
                        // closes it.
                        case 0:
                            switch (record.RecordType)
                            {
                                case 10:
                                    yield return record.AsStartSendingRecord();
                                    break;
                                case 89:
                                    yield return record.AsStopSendingRecord();
                                    break;
                                default:
                                    throw new NotSupportedException("RecordType " + record.RecordType + " in service " + record.Service + " not supported");
                            }
                            break;

                        // Service 1 is Autogiro. The address and specification record types are
                        // recognised but throw NotImplementedException, which stops enumeration of
                        // the whole input.
                        case 1:
                            switch (record.RecordType)
                            {
                                case 20:
                                    yield return record.AsStartAutogiroJobRecord();
                                    break;
                                case 30:
                                    yield return record.AsAutogiroAmount1Record();
                                    break;
                                case 31:
                                    yield return record.AsAutogiroAmount2Record();
                                    break;
                                case 40:
                                    throw new NotImplementedException("Support for Autogiro Address1 records has not been implemented");
                                case 41:
                                    throw new NotImplementedException("Support for Autogiro Address2 records has not been implemented");
                                case 49:
                                    throw new NotImplementedException("Support for Autogiro specification records has not been implemented");
                                case 88:
                                    yield return record.AsStopAutogiroJobRecord();
                                    break;
                                default:
                                    throw new NotSupportedException("RecordType " + record.RecordType + " in service " + record.Service + " not supported");
                            }
                            break;

                        case 4:
                            switch (record.RecordType)
                            {
                                case 20:
                                    yield return record.AsDirekteRemitteringStartJobRecord();
                                    break;
                                case 30:
                                    yield return record.AsDirekteRemitteringAmount1Record();
                                    break;
                                // Several direct-remittance record types all map to one common
                                // wrapper rather than to typed views.
                                case 31: case 40: case 49: case 50:
                                    yield return record.AsDirekteRemitteringRecord();
                                    break;
                                case 88:
                                    yield return record.AsStopDirekteRemitteringJobRecord();
                                    break;
                                default:
                                    throw new NotSupportedException("RecordType " + record.RecordType + " in service " + record.Service + " not supported");
                            }
                            break;

                        // Services 9 and 91 share the same generic OCR record layout.
                        case 9: case 91:
                            switch (record.RecordType)
                            {
                                case 20:
                                    yield return record.AsStartJobRecord();
                                    break;
                                case 30:
                                    yield return record.AsAmount1Record();
                                    break;
                                case 31:
                                    yield return record.AsAmount2Record();
                                    break;
                                case 32:
                                    // Record type 32 is yielded as the plain OcrRecord, without a
                                    // typed wrapper.
                                    yield return record;
                                    break;
                                case 88:
                                    yield return record.AsStopJobRecord();
                                    break;
                                default:
                                    throw new NotSupportedException("RecordType " + record.RecordType + " in service " + record.Service + " not supported");
                            }
                            break;

                        case 21:
                            // Service 21 is split by TypeNumber (columns 5–6). The values 24 and
                            // 94 select the information records, and any other value selects the
                            // other Avtalegiro record family, each with its own set of record
                            // types.
                            if (record.TypeNumber == 24 || record.TypeNumber == 94) // Avtalegiro datafil records
                            {
                                switch (record.RecordType)
                                {
                                    case 20:
                                        yield return new AvtalegiroInformationStartRecord(record);
                                        break;
                                    case 70:
                                        yield return new AvtalegiroInformationRecord(record);
                                        break;
                                    case 88:
                                        yield return new AvtalegiroInformationEndRecord(record);
                                        break;
                                    default:
                                        throw new NotSupportedException("RecordType " + record.RecordType + " is not supported");
                                }
                            }
                            else // Avtalegiro oppdrag/betalingskrav records
                            {
                                switch (record.RecordType)
                                {
                                    case 20:
                                        yield return new AvtalegiroOppdragBetalingskravStart(record);
                                        break;
                                    case 30:
                                        yield return new AvtalegiroOppdragBetalingskravBeløp1(record);
                                        break;
                                    case 31:
                                        yield return new AvtalegiroOppdragBetalingskravBeløp2(record);
                                        break;
                                    case 88:
                                        yield return new AvtalegiroOppdragBetalingskravSlutt(record);
                                        break;
                                    default:
                                        throw new NotSupportedException("RecordType " + record.RecordType + " is not supported");
                                }
                            }
                            break;

                        default:
                            throw new NotSupportedException("Service " + record.Service + " not supported");
                    }
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
