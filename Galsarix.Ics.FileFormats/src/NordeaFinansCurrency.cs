namespace Galsarix.Ics.FileFormats
{
    /**
     * 
     *  1  NOK     NOK-kurs 
     *  9  CAD     CanadaDollar 
       15  USD     USD-kurs 
       42  DKK     DKK-kurs 
       44  SEK     SEK-kurs 
       46  ISK     ISK-kurs 
       72  GBP     GBP-kurs 
       93  EUR     EUR-kurs 
       34  CHF     CHF-kurs 
       88  SGD     SGD-kurs 
       94  PLN     PLN-kurs 
       91  AUD     AUD-kurs  
       90  JPY     JPY-kurs 
     */
    public enum NordeaFinansCurrency
    {
        /// <summary>
        /// The numbers are the Nordea Finans currency codes listed above; keep them as they are.
        /// The members are listed in numeric order, not in the order of that list.
        /// </summary>
        Unspecified = 0,
        NOK = 1,
        CAD = 9,
        USD = 15,
        CHF = 34,
        DKK = 42,
        SEK = 44,
        ISK = 46,
        GBP = 72,
        SGD = 88,
        JPY = 90,
        AUD = 91,
        EUR = 93,
        PLN = 94
    }
}
