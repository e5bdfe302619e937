/*
 * Wraps the one-character type code of a customer ledger record in a value object. It compares,
 * hashes and prints by its string Value, and offers four shared instances for known codes.
 */
namespace Galsarix.Ics.FileFormats.Duett
{
    public class DuettCustomerLedgerRecordType
    {
        public DuettCustomerLedgerRecordType(string value)
        {
            Value = value;
        }

        public string Value { get; set; }

        #region Equals and GetHashCode

        /// <summary>
        /// Two instances are equal when their Value strings are equal. So a wrapper parsed from a
        /// record matches the shared instance with the same code: a parsed "O" equals Invoice.
        /// </summary>
        public bool Equals(DuettCustomerLedgerRecordType other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return Equals(other.Value, Value);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact type, so an instance of a subclass is never equal to an instance
            // of this class.
            if (obj.GetType() != typeof(DuettCustomerLedgerRecordType))
            {
                return false;
            }

            return Equals((DuettCustomerLedgerRecordType)obj);
        }

        public override int GetHashCode()
        {
            // A null Value hashes to 0, which matches Equals treating two null-valued instances as
            // equal.
            return Value?.GetHashCode() ?? 0;
        }

        public override string ToString()
        {
            return Value;
        }

        #endregion

        public static DuettCustomerLedgerRecordType Invoice = new DuettCustomerLedgerRecordType("O");
        public static DuettCustomerLedgerRecordType CreditNote = new DuettCustomerLedgerRecordType("K");
        public static DuettCustomerLedgerRecordType CashReceipt = new DuettCustomerLedgerRecordType("C");
        public static DuettCustomerLedgerRecordType Payment = new DuettCustomerLedgerRecordType("I");
    }
}
