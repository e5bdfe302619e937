/*
 * Maps one fixed-width K09 balance line onto typed properties by position and accepts only lines
 * whose first character is 4. Text fields are returned as read, and dates are parsed from ddMMyy
 * fields. Money fields hold whole cents, either unsigned or behind a leading sign character that
 * GetZenmetroAmountField decodes. Properties with setters write back into the same positions they
 * read from.
 */
using Galsarix.Ics.Library;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

namespace Galsarix.Ics.FileFormats.ZenmetroFactoring.K09
{
    public class ZenmetroFactoringK09V3Record : RecordBase
    {
        /// <summary>
        /// Throws NotSupportedException when the type field of the parsed line is not 4.
        /// </summary>
        public ZenmetroFactoringK09V3Record([NotNull] string record, int lineNumber) : base(record, lineNumber)
        {
            if (Type != "4")
            {
                throw new NotSupportedException("Record must start with 4");
            }
        }

        /// <summary>
        /// Creates an empty record and stamps type 4, so it passes the same check as a parsed line.
        /// </summary>
        public ZenmetroFactoringK09V3Record() : base((2 * 145) + 20)
        {
            Type = "4";
        }

        public string Type
        {
            get
            {
                return GetField(1, 1, true);
            }
            set
            {
                SetField(1, 1, value, false, FieldSizeExceededBehavior.Fail);
            }
        }

        public string Debitornr
        {
            get
            {
                return GetField(2, 9, true);
            }
            set
            {
                SetField(2, 9, value, false, FieldSizeExceededBehavior.Fail);
            }
        }

        public string Finanssperre
        {
            get
            {
                return GetField(10, 10, true);
            }
            set
            {
                SetField(10, 10, value, false, FieldSizeExceededBehavior.Fail);
            }
        }

        public string Purrestatus
        {
            get
            {
                return GetField(11, 12, true);
            }
            set
            {
                SetField(11, 12, value, false, FieldSizeExceededBehavior.Fail);
            }
        }

        /// <summary>
        /// When IsNumber accepts the field as read, leading zeros are stripped, so 0004711 becomes
        /// 4711. Unlike the K07 getter, this one does not trim before the check.
        /// </summary>
        public string KundensDebitornr
        {
            get
            {
                var result = GetField(13, 19, true);
                return result.IsNumber() ? result.TrimStart(new[] { '0' }) : result;
            }
            set
            {
                SetField(13, 19, value, false, FieldSizeExceededBehavior.Fail);
            }
        }

        /// <summary>
        /// Parsed with the shared ddMMyy format in the invariant culture. It has no setter, so it
        /// can only be read. The K09 reader prefers it as the voucher date.
        /// </summary>
        public DateTime? SisteFakturadato
        {
            get
            {
                return GetField(20, 25, true).TryParseDateExact(ZenmetroFactoringShortDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None);
            }
        }

        /// <summary>
        /// Used as the voucher date when the invoice date is missing, and also stored unfiltered as
        /// PaymentDate.
        /// </summary>
        public DateTime? SisteBetalingsdato
        {
            get
            {
                return GetField(26, 31, true).TryParseDateExact(ZenmetroFactoringShortDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None);
            }
        }

        /// <summary>
        /// Converts cents to currency units, so a raw 12345 becomes 123.45. A null from
        /// GetDecimalNullable stays null instead of becoming zero.
        /// </summary>
        public decimal? SistebetalteBeløp
        {
            get
            {
                var result = GetDecimalNullable(32, 44);
                var scale = (decimal)100;
                return result == null ? null : (decimal?)(result.GetValueOrDefault() / scale);
            }
        }

        /// <summary>
        /// Shares position 45 with the start of Saldo, so this is the sign character that Saldo
        /// decodes.
        /// </summary>
        public string SaldoDebitEllerKredit
        {
            get
            {
                return GetField(45, 45, true);
            }
            set
            {
                SetField(45, 45, value, false, FieldSizeExceededBehavior.Fail);
            }
        }

        /// <summary>
        /// Signed balance: a sign character followed by cents, decoded by GetZenmetroAmountField.
        /// </summary>
        public decimal Saldo
        {
            get
            {
                return GetZenmetroAmountField(45, 58);
            }
        }

        /// <summary>
        /// This field and the amount fields after it, up to Over180, sit back to back in
        /// equal-width slots. They use the same sign-plus-cents encoding as Saldo.
        /// </summary>
        public decimal IkkeForfaltSaldo
        {
            get
            {
                return GetZenmetroAmountField(59, 72);
            }
        }

        public decimal Max15
        {
            get
            {
                return GetZenmetroAmountField(73, 86);
            }
        }

        public decimal Max30
        {
            get
            {
                return GetZenmetroAmountField(87, 100);
            }
        }

        public decimal Max60
        {
            get
            {
                return GetZenmetroAmountField(101, 114);
            }
        }

        public decimal Max90
        {
            get
            {
                return GetZenmetroAmountField(115, 128);
            }
        }

        public decimal Max180
        {
            get
            {
                return GetZenmetroAmountField(129, 142);
            }
        }

        public decimal Over180
        {
            get
            {
                return GetZenmetroAmountField(143, 156);
            }
        }

        /// <summary>
        /// Scaled by 100 like the last paid amount, so a raw 250 becomes 2.50.
        /// </summary>
        public decimal? ForfProsent
        {
            get
            {
                var result = GetDecimalNullable(157, 161);
                var scale = (decimal)100;
                return result == null ? null : (decimal?)(result.GetValueOrDefault() / scale);
            }
        }

        /// <summary>
        /// A plain integer with no scaling, unlike the amount fields. ReklDag and AntallPosterRekl
        /// are read the same way.
        /// </summary>
        public int ForfDag
        {
            get
            {
                return GetInt32(162, 166);
            }
            set
            {
                SetInt32(162, 166, value, true, false);
            }
        }

        public int ReklDag
        {
            get
            {
                return GetInt32(167, 171);
            }
            set
            {
                SetInt32(167, 171, value, true, false);
            }
        }

        public int AntallPosterRekl
        {
            get
            {
                return GetInt32(172, 176);
            }
            set
            {
                SetInt32(172, 176, value, true, false);
            }
        }

        /// <summary>
        /// A whole number without the cent scaling used for amounts. Salgsgrense is read the same
        /// way.
        /// </summary>
        public long Kredittgrense
        {
            get
            {
                return GetInt64(177, 185);
            }
            set
            {
                SetInt64(177, 185, value, true);
            }
        }

        /// <summary>
        /// The K09 reader passes this through IfValidDate to set the due date, so years up to 2000
        /// count as absent.
        /// </summary>
        public DateTime? GyldigTilDato
        {
            get
            {
                return GetField(186, 191, true).TryParseDateExact(ZenmetroFactoringShortDateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None);
            }
        }

        public string Selgerkode
        {
            get
            {
                return GetField(192, 195, true);
            }
            set
            {
                SetField(192, 195, value, false, FieldSizeExceededBehavior.Fail);
            }
        }

        public long Salgsgrense
        {
            get
            {
                return GetInt64(196, 204);
            }
            set
            {
                SetInt64(196, 204, value, true);
            }
        }

        /// <summary>
        /// The K09 reader maps this to the debtor's organisation number.
        /// </summary>
        public string Enhetsnr
        {
            get
            {
                return GetField(205, 213, true);
            }
            set
            {
                SetField(205, 213, value, false, FieldSizeExceededBehavior.Fail);
            }
        }

        public string AnnetIdNr
        {
            get
            {
                return GetField(214, 230, true);
            }
            set
            {
                SetField(214, 230, value, false, FieldSizeExceededBehavior.Fail);
            }
        }

        /// <summary>
        /// The K09 reader copies this and the postal code, city and country fields that follow into
        /// the voucher's debtor, and Valuta into its currency.
        /// </summary>
        public string Navn
        {
            get
            {
                return GetField(231, 265, true);
            }
            set
            {
                SetField(231, 265, value, false, FieldSizeExceededBehavior.Fail);
            }
        }

        public string PostNummer
        {
            get
            {
                return GetField(266, 274, true);
            }
            set
            {
                SetField(266, 274, value, false, FieldSizeExceededBehavior.Fail);
            }
        }

        public string PostSted
        {
            get
            {
                return GetField(275, 299, true);
            }
            set
            {
                SetField(275, 299, value, false, FieldSizeExceededBehavior.Fail);
            }
        }

        public string Land
        {
            get
            {
                return GetField(300, 302, true);
            }
            set
            {
                SetField(300, 302, value, false, FieldSizeExceededBehavior.Fail);
            }
        }

        public string Kundenr
        {
            get
            {
                return GetField(303, 307, true);
            }
            set
            {
                SetField(303, 307, value, false, FieldSizeExceededBehavior.Fail);
            }
        }

        public string Valuta
        {
            get
            {
                return GetField(308, 310, true);
            }
            set
            {
                SetField(308, 310, value, false, FieldSizeExceededBehavior.Fail);
            }
        }

        /// <summary>
        /// Shared by the three date getters. The two-digit year is widened to four digits by the
        /// invariant culture's calendar.
        /// </summary>
        public const string ZenmetroFactoringShortDateFormat = "ddMMyy";

        /// <summary>
        /// Reads the whole field and treats a leading K, compared with EqualText, as a minus sign;
        /// any other first character counts as plus. It then parses the remaining characters as a
        /// decimal and divides by 100. So K0000000012345 gives -123.45, and the same digits behind
        /// a 0 give 123.45.
        /// </summary>
        protected decimal GetZenmetroAmountField(int start, int end)
        {
            var field = GetField(start, end, true);
            var negative = field.Sub(0, 1).EqualText("K");
            var result = field.Substring(1).ToDecimal();
            var scale = (decimal)100;
            return ((negative) ? -1 : 1) * (result / scale);
        }
    }
}
