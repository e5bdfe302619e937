using Galsarix.Ics.Contracts;

namespace Galsarix.Ics.FileFormats.Duett
{
    /// <summary>
    /// Fixed-width customer record (VB_KUNDE). The base layout is 135 characters; like the customer
    /// ledger record, the debtor number field may be widened by up to 3 characters, and every field
    /// after it shifts right by that many.
    /// </summary>
    public class DuettCustomerRecord : DuettRecord
    {
        private readonly int _extraDebtorNumberCharacters;

        public DuettCustomerRecord(int extraDebtorNumberCharacters)
            : base(135 + extraDebtorNumberCharacters)
        {
            _extraDebtorNumberCharacters = extraDebtorNumberCharacters;
        }

        public string CustomerNumber
        {
            get { return GetField(1, 8 + _extraDebtorNumberCharacters); }
            set { SetField(1, 8 + _extraDebtorNumberCharacters, value); }
        }

        public string CustomerName
        {
            get { return GetField(9 + _extraDebtorNumberCharacters, 33 + _extraDebtorNumberCharacters); }
            set { SetField(9 + _extraDebtorNumberCharacters, 33 + _extraDebtorNumberCharacters, value, FieldSizeExceededBehavior.Trim); }
        }

        /// <summary>
        /// Writes address lines, zip code and city; reading gives those four back.
        /// </summary>
        public IAddress Address
        {
            get
            {
                var e = _extraDebtorNumberCharacters;
                return new FileFormats.Address { Address1 = GetField(34 + e, 58 + e), Address2 = GetField(59 + e, 83 + e), ZipCode = GetField(84 + e, 87 + e), City = GetField(88 + e, 107 + e) };
            }
            set
            {
                var e = _extraDebtorNumberCharacters;
                SetField(34 + e, 58 + e, value?.Address1, FieldSizeExceededBehavior.Trim);
                SetField(59 + e, 83 + e, value?.Address2, FieldSizeExceededBehavior.Trim);
                SetField(84 + e, 87 + e, value?.ZipCode);
                SetField(88 + e, 107 + e, value?.City, FieldSizeExceededBehavior.Trim);
            }
        }

        public string Phone
        {
            get { return GetField(108 + _extraDebtorNumberCharacters, 119 + _extraDebtorNumberCharacters); }
            set { SetField(108 + _extraDebtorNumberCharacters, 119 + _extraDebtorNumberCharacters, value, FieldSizeExceededBehavior.Trim); }
        }

        public string BankAccountNumber
        {
            get { return GetField(120 + _extraDebtorNumberCharacters, 130 + _extraDebtorNumberCharacters); }
            set { SetField(120 + _extraDebtorNumberCharacters, 130 + _extraDebtorNumberCharacters, value); }
        }

        public int PaymentDays
        {
            get { return GetInt32(131 + _extraDebtorNumberCharacters, 133 + _extraDebtorNumberCharacters); }
            set { SetInt32(131 + _extraDebtorNumberCharacters, 133 + _extraDebtorNumberCharacters, value); }
        }

        /// <summary>
        /// UseDefault (0) leaves the field blank, so the job setting applies.
        /// </summary>
        public DuettInterestCode InterestCode
        {
            get { return (DuettInterestCode)(GetInt32Nullable(134 + _extraDebtorNumberCharacters) ?? 0); }
            set { SetField(134 + _extraDebtorNumberCharacters, 134 + _extraDebtorNumberCharacters, value == DuettInterestCode.UseDefault ? null : ((int)value).ToString()); }
        }

        public DuettReminderTerms ReminderTerms
        {
            get { return (DuettReminderTerms)(GetInt32Nullable(135 + _extraDebtorNumberCharacters) ?? 0); }
            set { SetField(135 + _extraDebtorNumberCharacters, 135 + _extraDebtorNumberCharacters, value == DuettReminderTerms.UseDefault ? null : ((int)value).ToString()); }
        }
    }
}
