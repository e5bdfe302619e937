namespace Galsarix.Ics.FileFormats.Mamut
{
    /// <summary>
    /// Zero means not initialised, distinct from None, which is a chosen mode.
    /// </summary>
    public enum MamutInterestMode
    {
        //  The record has not been initialized with a value. 
        Unspecified = 0,
        None = 1,
        Always = 2,
        Above30DaysOnly = 3
    }
}
