/*
 * None is 0, the default; referencing LetterLowPriority gives an obsolete warning, yet value 3
 * still casts to it.
 */
using System;

namespace Galsarix.Ics.FileFormats
{
    public enum AsixDeliveryOption
    {
        None = 0,
        Email = 1,
        Letter = 2,
        [Obsolete("Obsolete delivery option.")]
        LetterLowPriority = 3,
        EHF = 4,
        Autogiro = 5
    }
}
