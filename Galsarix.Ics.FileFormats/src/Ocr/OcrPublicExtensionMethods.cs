/*
 * Extension that returns only an OcrFile's Avtalegiro information jobs, filtered lazily from Jobs
 * by interface type. A null file throws when the method is called, not when the result is
 * enumerated.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public static class OcrPublicExtensionMethods
    {
        public static IEnumerable<IAvtalegiroInformationJobInfo> GetAvtalegiroInformation(this OcrFile ocrFile)
        {
            if (ocrFile == null)
            {
                throw new ArgumentNullException(nameof(ocrFile));
            }

            return ocrFile.Jobs.OfType<IAvtalegiroInformationJobInfo>();
        }
    }
}
