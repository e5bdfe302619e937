/*
 * Maps one voucher to an OpCustTr record whose fields are stored as typed values under short
 * column names; the base class formats them as text when the record is written.
 */
using System;
using Galsarix.Ics.Contracts;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.VismaBusiness
{
    public class VismaBusinessOpenEntryRecord : VismaBusinessFileRecord
    {
        /// <summary>
        /// Requires a voucher with a debtor. When the voucher's type code is empty it falls back to
        /// VismaBusinessVoucherType.Get of the voucher type. When no due date is set, the due date
        /// falls back to the voucher date.
        /// </summary>
        public VismaBusinessOpenEntryRecord(IVoucher voucher)
            : base("OpCustTr")
        {
            if (voucher == null)
            {
                throw new ArgumentNullException("voucher");
            }

            if (voucher.Debtor == null)
            {
                throw new Exception("Dbetor must be set on voucher");
            }

            CustomerNumber = voucher.Debtor.Number;
            CustomerName = voucher.Debtor.Name;
            VoucherNumber = voucher.NumberFormatted;
            Date = voucher.Date;
            VoucherTypeCode = string.IsNullOrEmpty(voucher.VoucherTypeCode) ? VismaBusinessVoucherType.Get(voucher.VoucherType) : voucher.VoucherTypeCode;
            Text = voucher.Text;
            Remainder = voucher.GetRemainder();
            DueDate = voucher.DateDue.GetValueOrDefault(voucher.Date);
            InvoiceNumber = voucher.InvoiceNumber;
        }

        /// <summary>
        /// The getters use Get, so a field that was never set reads as null or default instead of
        /// throwing.
        /// </summary>
        public string CustomerNumber
        {
            get { return Get<string>("CustNo"); }
            set { Set("CustNo", value); }
        }

        public string CustomerName
        {
            get { return Get<string>("Nm"); }
            set { Set("Nm", value); }
        }
        public string VoucherNumber
        {
            get { return Get<string>("VoNo"); }
            set { Set("VoNo", value); }
        }

        public DateTime Date
        {
            get { return Get<DateTime>("VoDt"); }
            set { Set("VoDt", value); }
        }
        
        public string VoucherTypeCode
        {
            get { return Get<string>("VoTp"); }
            set { Set("VoTp", value); }
        }

        public string Text
        {
            get { return Get<string>("Txt"); }
            set { Set("Txt", value); }
        }

        /// <summary>
        /// Stored as a boxed decimal or as null, so Write prints either two decimal places or an
        /// empty field.
        /// </summary>
        public decimal? Remainder
        {
            get { return Get<decimal?>("RAm"); }
            set { Set("RAm", value); }
        }

        public DateTime DueDate
        {
            get { return Get<DateTime>("DueDt"); }
            set { Set("DueDt", value); }
        }
        public string InvoiceNumber
        {
            get { return Get<string>("InvoNo"); }
            set { Set("InvoNo", value); }
        }

        /// <summary>
        /// Sets the column order used for the header line and for every written line.
        /// </summary>
        public override string[] GetColumns()
        {
            return new[] { "CustNo", "Nm", "VoNo", "VoDt", "VoTp", "Txt", "RAm", "DueDt", "InvoNo" };
        }

    }
}
