/*
 * Lazily lists the start records of the jobs in OCR text by filtering OcrFileIterator output to
 * IOcrStartJobRecord. Autogiro start records are included because their wrapper derives from the
 * generic start wrapper. The reader is read once, on the first enumeration.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public class OcrJobsIterator : IEnumerable<IOcrStartJobRecord>
    {
        private readonly OcrFileIterator _iterator;

        public OcrJobsIterator(TextReader reader)
        {
            _iterator = new OcrFileIterator(reader);
        }

        public IEnumerator<IOcrStartJobRecord> GetEnumerator()
        {
            return _iterator.OfType<IOcrStartJobRecord>()
                            .GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
