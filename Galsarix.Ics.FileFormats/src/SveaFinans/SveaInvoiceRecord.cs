/*
 * Fixed-width invoice record of 710 positions, built on SveaFileRecord with record type Invoice
 * and a creditor number. Each property reads or writes one slice through the base class's typed
 * helpers, given as first and last position; InvoiceCity ending at 710 matches the record length.
 * Dates take only a start position and span eight positions, as the gaps after InvoiceDate,
 * DueDate and BirthDate show. Text setters choose Trim or Skip for oversized values field by
 * field, and the rest use SetField's default.
 */
using System;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.SveaFinans
{
    public class SveaInvoiceRecord : SveaFileRecord
    {
        public SveaInvoiceRecord(int creditorNumber)
            : base(710, SveaRecordType.Invoice, creditorNumber)
        { }

        public long InvoiceNumber
        {
            get => GetInt64(10, 19);
            set => SetInt64(10, 19, value);
        }

        public long CustomerNumber
        {
            get => GetInt64(20, 29);
            set => SetInt64(20, 29, value);
        }

        public int? Object
        {
            get => GetInt32(30, 34);
            set => SetInt32(30, 34, value);
        }

        /// <summary>
        /// Forty positions, 35 through 74. Longer names go through the Trim behavior rather than
        /// failing.
        /// </summary>
        public string Name
        {
            get => GetField(35, 74);
            set => SetField(35, 74, value, RecordBase.FieldSizeExceededBehavior.Trim);
        }

        public string CareOfAttention
        {
            get => GetField(75, 114);
            set => SetField(75, 114, value, RecordBase.FieldSizeExceededBehavior.Trim);
        }

        public string Address
        {
            get => GetField(115, 154);
            set => SetField(115, 154, value, RecordBase.FieldSizeExceededBehavior.Trim);
        }

        /// <summary>
        /// Five positions held as an int, unlike InvoiceZipCode, which is text. As an int, a code
        /// with a leading zero reads back without it.
        /// </summary>
        public int ZipCode
        {
            get => GetInt32(155, 159);
            set => SetInt32(155, 159, value);
        }

        public string City
        {
            get => GetField(160, 179);
            set => SetField(160, 179, value, RecordBase.FieldSizeExceededBehavior.Trim);
        }

        public int? OrganisationNumber
        {
            get => GetInt32(180, 189);
            set => SetInt32(180, 189, value);
        }

        /// <summary>
        /// Spaces are removed before writing, so "12 34 56" is stored as "123456". Null passes
        /// through the null-conditional unchanged. The field has 18 positions and uses Skip when
        /// the value is longer.
        /// </summary>
        public string PhoneNumber
        {
            get => GetField(190, 207);
            set => SetField(190, 207, value?.Replace(" ", string.Empty), RecordBase.FieldSizeExceededBehavior.Skip);
        }

        public string CountryCode
        {
            get => GetField(208, 210);
            set => SetField(208, 210, value);
        }

        /// <summary>
        /// Starts at 211 and fills eight positions, up to DueDate at 219.
        /// </summary>
        public DateTime InvoiceDate
        {
            get => GetDate(211);
            set => SetDate(211, value);
        }

        public DateTime DueDate
        {
            get => GetDate(219);
            set => SetDate(219, value);
        }

        public string CreditorReference
        {
            get => GetField(227, 258);
            set => SetField(227, 258, value, RecordBase.FieldSizeExceededBehavior.Trim);
        }

        public string DebtorReference
        {
            get => GetField(259, 290);
            set => SetField(259, 290, value, RecordBase.FieldSizeExceededBehavior.Trim);
        }

        public string DebtorOrderNumber
        {
            get => GetField(291, 322);
            set => SetField(291, 322, value, RecordBase.FieldSizeExceededBehavior.Skip);
        }

        public decimal Amount
        {
            get => GetDecimal(323, 334);
            set => SetDecimal(323, 334, value);
        }

        public decimal VatAmount
        {
            get => GetDecimal(335, 346);
            set => SetDecimal(335, 346, value);
        }

        public string Currency
        {
            get => GetField(347, 349);
            set => SetField(347, 349, value);
        }

        /// <summary>
        /// Stored as a whole number of ten-thousandths. A rate of 10.5 is written as 105000 and
        /// reads back as 105000 / 10000 = 10.5. Null is written as 0, and the cast to long
        /// truncates, so 1.23456 is stored as 12345.
        /// </summary>
        public decimal? CurrencyRate
        {
            get => GetField(350, 357).ToInt64Nullable()/10000M;
            set => SetInt64(350, 357, (long)((value ?? 0M)*10000));
        }

        public string ForeignZipCity
        {
            get => GetField(358, 393);
            set => SetField(358, 393, value, RecordBase.FieldSizeExceededBehavior.Trim);
        }

        public int? CustomerGroup
        {
            get => GetInt32(394, 396);
            set => SetInt32(394, 396, value);
        }

        public int? SalesPerson
        {
            get => GetInt32(398, 400);
            set => SetInt32(398, 400, value);
        }

        public string Email
        {
            get => GetField(401, 450);
            set => SetField(401, 450, value, RecordBase.FieldSizeExceededBehavior.Skip);
        }

        public int? DistributionCode
        {
            get => GetInt32(451, 452);
            set => SetInt32(451, 452, value);
        }

        public string OrganisationNumberAlpha
        {
            get => GetField(453, 463);
            set => SetField(453, 463, value, RecordBase.FieldSizeExceededBehavior.Skip);
        }

        public string LanguageCode
        {
            get => GetField(464, 465);
            set => SetField(464, 465, value);
        }

        public long? Kid
        {
            get => GetInt64(466, 490);
            set => SetInt64(466, 490, value);
        }

        /// <summary>
        /// A single position holding one character, or nothing when null.
        /// </summary>
        public char? InvoiceType
        {
            get => GetChar(491);
            set => SetChar(491, value);
        }

        /// <summary>
        /// A one-digit field, so the first and last positions are both 492.
        /// </summary>
        public int? ClaimCode
        {
            get => GetInt32(492, 492);
            set => SetInt32(492, 492, value);
        }

        public int? PurchaseStatus
        {
            get => GetInt32(493, 493);
            set => SetInt32(493, 493, value);
        }

        public string VatNumber
        {
            get => GetField(494, 518);
            set => SetField(494, 518, value);
        }

        /// <summary>
        /// Nullable date that fills eight positions from 519, up to InvoiceName at 527.
        /// </summary>
        public DateTime? BirthDate
        {
            get => GetDate(519);
            set => SetDate(519, value);
        }

        /// <summary>
        /// This field begins a second name and address block, from 527 to 710, separate from Name,
        /// CareOfAttention, Address, ZipCode and City at 35 to 179.
        /// </summary>
        public string InvoiceName
        {
            get => GetField(527, 566);
            set => SetField(527, 566, value, RecordBase.FieldSizeExceededBehavior.Trim);
        }
        
        public string InvoiceCareOfAttention
        {
            get => GetField(567, 606);
            set => SetField(567, 606, value, RecordBase.FieldSizeExceededBehavior.Trim);
        }

        public string InvoiceAddress1
        {
            get => GetField(607, 646);
            set => SetField(607, 646, value, RecordBase.FieldSizeExceededBehavior.Trim);
        }

        public string InvoiceAddress2
        {
            get => GetField(647, 686);
            set => SetField(647, 686, value, RecordBase.FieldSizeExceededBehavior.Trim);
        }

        public string InvoiceZipCode
        {
            get => GetField(687, 691);
            set => SetField(687, 691, value);
        }

        public string InvoiceCity
        {
            get => GetField(692, 710);
            set => SetField(692, 710, value, RecordBase.FieldSizeExceededBehavior.Trim);
        }
    }
}
