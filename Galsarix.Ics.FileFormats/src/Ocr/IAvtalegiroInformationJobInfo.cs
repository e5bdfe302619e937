/*
 * Groups Avtalegiro information records under the account number they belong to.
 */
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Ocr
{
    public interface IAvtalegiroInformationJobInfo
    {
        string AccountNumber { get; }

        IEnumerable<IAvtalegiroInformationRecord> Records { get; }
    }
}
