/*
 * Represents one voucher as a #VER section. The header holds the series code, number, voucher
 * date, text, registration date and sign. It is followed by the voucher's #TRANS rows, which
 * SieParentItem places between brace lines. SieFileReader reads this layout back and joins the two
 * fields after the tag into the voucher number.
 */
using System;
using System.Collections.Generic;

namespace Galsarix.Ics.FileFormats.Sie
{
    public class SieVerifiedTransactionsItem : SieParentItem
    {
        public SieVerifiedTransactionsItem(IEnumerable<SieTransactionItem> transactionItems, string voucherTypeCode, string number, DateTime verDate, string verText, DateTime? regDate = null, string sign = null)
        {
            TransactionItems = transactionItems;
            VoucherTypeCode = voucherTypeCode;
            Number = number;
            VerDate = verDate;
            VerText = verText;
            RegDate = regDate;
            Sign = sign;
        }

        public override string Label => "VER";

        public string VoucherTypeCode { get; private set; }
        public string Number { get; private set; }
        public DateTime VerDate { get; set; }
        public string VerText { get; set; }
        public DateTime? RegDate { get; set; }
        public string Sign { get; set; }


        public IEnumerable<SieTransactionItem> TransactionItems { get; private set; }
        /// <summary>
        /// All six header values are yielded even when unset, so null ones appear as "" and later
        /// fields keep their positions. VerDate must not be DateTime.MinValue, or WriteDate throws.
        /// </summary>
        protected override IEnumerable<string> ParentValues
        {
            get
            {
                yield return VoucherTypeCode;
                yield return Number;
                yield return WriteDate(VerDate);
                yield return VerText;
                yield return WriteDate(RegDate);
                yield return Sign;
            }
        }

        protected override IEnumerable<SieItem> SubEntries
        {
            get
            {
                // The sequence is returned as given, and a null one leaves the braces with no rows
                // between them.
                return TransactionItems;
            }
        }
    }
}
