/*
 * Declares an internal section shape: its records plus start and end records, where only the end
 * record can be set.
 */
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.DanskBetalingsservice;

internal interface IPaymentSection
{
    IEnumerable<IDanishPaymentFileRecord> Records { get; }

    ISectionStartRecord SectionStartRecord { get; }
    ISectionEndRecord SectionEndRecord { get; set; }

}
