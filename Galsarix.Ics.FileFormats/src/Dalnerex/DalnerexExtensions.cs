/*
 * Looks up reference numbers on an item detail by reference type code, returning all matches, the
 * first match, or the first match as a nullable decimal; each helper builds on the one before.
 */
namespace Galsarix.Ics.FileFormats.Dalnerex
{
    using Galsarix.Ics.Library;
    using System.Linq;

    public static class DalnerexExtensions
    {
        public static string[] GetRefCoded(this ItemDetail i, string typeCode)
        {
            return i.ReferenceCoded.Where(l => l.ReferenceTypeCode == typeCode).Select(l => l.ReferenceNumber).ToArray();
        }

        public static string GetRefCodedSingle(this ItemDetail i, string typeCode)
        {
            return i.GetRefCoded(typeCode).FirstOrDefault();
        }

        public static decimal? GetRefCodedDecimal(this ItemDetail i, string typeCode)
        {
            string v = i.GetRefCodedSingle(typeCode);
            // No match returns null at once, so only a found string reaches ToDecimalNullable.
            if (v == null)
            {
                return null;
            }

            return v.ToDecimalNullable();
        }
    }
}
