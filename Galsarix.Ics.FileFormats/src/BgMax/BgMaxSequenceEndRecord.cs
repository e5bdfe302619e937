/*
 * Reads and writes the fixed-column fields of a BgMax sequence end record. The parameterless
 * constructor starts a new record with transaction code 15, and the other wraps an existing line.
 * The setters validate currency and deposit type, and a regular expression splits the bank account
 * field into clearing and account numbers.
 */
using System;
using System.Text.RegularExpressions;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.BgMax {
    public class BgMaxSequenceEndRecord : BgMaxRecord {
        /// <summary>
        /// Applied after leading zeros are trimmed: four clearing digits, a run of zeros, then the
        /// account digits. Example: 12340000056789 gives clearing 1234 and account 56789, while
        /// 123456789 has no zero run after its first four digits and does not match.
        /// </summary>
        private Regex ClearingNumberRegex { get; } = new Regex("^([0-9]{4})[0]+([0-9]+?)$");

        public BgMaxSequenceEndRecord(string record, int lineNumber) : base(record, lineNumber) { }

        public BgMaxSequenceEndRecord() {
            TransactionCode = "15"; // 15 = Löpnr 15 Deb/kred
        }

        public string PayeeBankClearingNumber {
            get {
                var bankAccountWithClearingNumber = GetField(3, 37).TrimStart('0');

                var match = ClearingNumberRegex.Match(bankAccountWithClearingNumber);
                if (match.Success) {
                    return match.Groups[1].Value;
                }

                return null;
            }
        }

        public string PayeeBankAccountNumber {
            get {
                var bankAccountWithClearingNumber = GetField(3, 37).TrimStart('0');

                var match = ClearingNumberRegex.Match(bankAccountWithClearingNumber);
                if (match.Success) {
                    return match.Groups[2].Value;
                }

                // Without a match the whole trimmed field is the account number, and the clearing
                // number getter returns null.
                return bankAccountWithClearingNumber;
            }
        }

        /// <summary>
        /// Clearing number is included, no separator, padded with zeros.
        /// </summary>
        public string PayeeBankAccountWithClearingNumber { get => GetField(3, 37).TrimStart('0'); set => SetField(3, 37, value, true, paddingCharacter: '0'); }

        public DateTime PaymentDate { get => GetField(38, 45).ParseDateExact("yyyyMMdd"); set => SetField(38, 45, value.ToString("yyyyMMdd")); }
        public string DepositSerialNumber { get => GetField(46, 50).TrimStart('0'); set => SetField(46, 50, value, true, paddingCharacter: '0'); }
        public decimal DepositAmount { get => GetField(51, 68).ToDecimal() / 100; set => SetField(51, 68, (value * 100).ToString("0"), true, paddingCharacter: '0'); }

        /// <summary>
        /// 3 characters
        /// </summary>
        public string Currency {
            get => GetField(69, 71);
            set {
                // Null or any length other than three throws. The writer passes the group's
                // currency here, so every voucher needs a three-character one.
                if (value == null || value.Length != 3) {
                    throw new Exception("Unexpected value " + value + ", expected 3 characters");
                }
                SetField(69, 71, value);
            }
        }

        public int PaymentCount { get => GetField(72, 79).ToInt32(); set => SetField(72, 79, value.ToString("0"), true, paddingCharacter: '0'); }

        /// <summary>
        /// 1 character
        /// </summary>
        public string DepositType {
            get => GetField(80, 80);
            set {
                // Null, empty, K or D are accepted; anything else throws.
                if (!value.IsNullOrEmpty() && value != "K" && value != "D") {
                    throw new Exception("Unexpected value " + value + ", expected 1 character");
                }
                SetField(80, 80, value);
            }
        }
    }
}
