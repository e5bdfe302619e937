/*
 * Lazily yields the amount-1 records of one job, found by its job number in OCR text. The sequence
 * skips records until a start record with the wanted number appears, ends at the next stop record,
 * and keeps only IOcrAmount1Record items. If no job matches, it is empty.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class OcrJobAmountsIterator : IEnumerable<IOcrAmount1Record>
    {
        private readonly int _jobNumber;
        private readonly OcrFileIterator _iterator;

        public OcrJobAmountsIterator(TextReader reader, int jobNumber)
        {
            _iterator = new OcrFileIterator(reader);
            _jobNumber = jobNumber;
        }

        public IEnumerator<IOcrAmount1Record> GetEnumerator()
        {
            // The Autogiro start wrapper derives from the generic start wrapper, so an Autogiro
            // job with this number also matches. A second enumeration reads an already exhausted
            // reader.
            return _iterator.SkipWhile(r => !(r is IOcrStartJobRecord) || ((IOcrStartJobRecord) r).JobNumber != _jobNumber)
                            .TakeWhile(r => !(r is IOcrStopJobRecord))
                            .OfType<IOcrAmount1Record>()
                            .GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
