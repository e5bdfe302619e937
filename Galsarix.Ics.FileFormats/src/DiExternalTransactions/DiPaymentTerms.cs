/*
 * Wraps one payment-terms code string in a value object whose equality and hashing follow that
 * string; the static fields hold named codes to pass in.
 */
namespace Galsarix.Ics.FileFormats.DiExternalTransactions
{
    public class DiPaymentTerms
    {
        /// <summary>
        /// These are plain strings, not instances; wrap one, as new DiPaymentTerms(Net30Days), to
        /// compare.
        /// </summary>
        public static string Standard = "S";
        public static string Net14Days = "1";
        public static string Net10Days = "5";
        public static string Net20Days = "9";
        public static string Net30Days = "2";
        public static string Net45Days = "7";
        public static string Net60Days = "8";
        public static string FreeMonthPlus30Days = "3";
        public static string FreeMonthPlus60Days = "4";
        public static string FreeMonth = "6";
        public static string FreeFreightPlusXDays = "F";
        public static string NetXDays = "N";
        public static string Manual = "M";

        private readonly string _value; 
        public DiPaymentTerms(string value)
        {
            _value = value;
        }

        public string StringValue
        {
            get { return _value; }
        }
        public override bool Equals(object obj)
        {
            var other = obj as DiPaymentTerms;
            // Codes are compared ordinally; null or another type gives false.
            return other != null && other.StringValue == _value;
        }
        
        public override int GetHashCode()
        {
            // Hashes only the code so it agrees with Equals.
            return _value.GetHashCode();
        }            
    }
}
