/*
 * Maps one fixed-width text line onto named properties, each reading and writing a fixed column
 * range through the GetField and SetField helpers of RecordBase. The ranges run back to back from
 * column 1 to column 622, each starting one past the previous end, so an end column reads as
 * inclusive: 1 to 3, then 4 to 5. Most fields stay plain text; the two date fields convert through
 * the yyyy-MM-dd pattern, and the three decimal fields translate between a comma decimal separator
 * in the line and an invariant-culture number. The constructors only hand their input, or the
 * value 693, to the base class.
 */
using System;
using System.Globalization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.Welvaren
{
    /// <summary>
    /// Marked obsolete with the message Not used, so any code that references this type gets an
    /// obsolete warning.
    /// </summary>
    [Obsolete("Not used")]
    public class WelvarenMverkMnettRecord : RecordBase
    {
        /// <summary>
        /// Every getter passes true and every setter passes false as the last argument of the base
        /// helpers; the meaning of those flags is decided in RecordBase, so a new field should copy
        /// the same pair. BRK takes columns 1 to 3, three characters.
        /// </summary>
        public String BRK { get { return GetField(1, 3, true); } set { SetField(1, 3, value, false); } }

        public String SYS_ID { get { return GetField(4, 5, true); } set { SetField(4, 5, value, false); } }

        /// <summary>
        /// TID spans columns 6 to 20, fifteen characters.
        /// </summary>
        public String TID { get { return GetField(6, 20, true); } set { SetField(6, 20, value, false); } }

        public String KK { get { return GetField(21, 21, true); } set { SetField(21, 21, value, false); } }

        public String BLG_LOPE_NR { get { return GetField(22, 28, true); } set { SetField(22, 28, value, false); } }

        public String BLG_LINJE_NR { get { return GetField(29, 35, true); } set { SetField(29, 35, value, false); } }

        /// <summary>
        /// Filler ranges are exposed like any other field. Because every range is written as
        /// absolute columns, deleting a property never moves its neighbours, but widening one range
        /// makes it overlap the next field.
        /// </summary>
        public String FILLER { get { return GetField(36, 38, true); } set { SetField(36, 38, value, false); } }

        public String IMPKODE { get { return GetField(39, 39, true); } set { SetField(39, 39, value, false); } }

        public String IMPFNR { get { return GetField(40, 42, true); } set { SetField(40, 42, value, false); } }

        public String SAP_STATUS_KD { get { return GetField(43, 43, true); } set { SetField(43, 43, value, false); } }

        public String STATUS_KD { get { return GetField(44, 44, true); } set { SetField(44, 44, value, false); } }

        public String STATUS_TID { get { return GetField(45, 59, true); } set { SetField(45, 59, value, false); } }

        public String OID { get { return GetField(60, 62, true); } set { SetField(60, 62, value, false); } }

        public String TERMID { get { return GetField(63, 66, true); } set { SetField(63, 66, value, false); } }

        public String BLG_ANT_LJ { get { return GetField(67, 73, true); } set { SetField(67, 73, value, false); } }

        public String BA_TYPE { get { return GetField(74, 74, true); } set { SetField(74, 74, value, false); } }
        
        public String BLG_KD2 { get { return GetField(75, 75, true); } set { SetField(75, 75, value, false); } }
        
        public String STED_KD { get { return GetField(76, 76, true); } set { SetField(76, 76, value, false); } }
        
        public String FILLER2 { get { return GetField(77, 78, true); } set { SetField(77, 78, value, false); } }
        
        public String BA { get { return GetField(79, 80, true); } set { SetField(79, 80, value, false); } }
        
        public String ARKIV_BA { get { return GetField(81, 82, true); } set { SetField(81, 82, value, false); } }
        
        public String BLGNR_NUM { get { return GetField(83, 88, true); } set { SetField(83, 88, value, false); } }
        
        public String REFNR { get { return GetField(89, 94, true); } set { SetField(89, 94, value, false); } }
        
        /// <summary>
        /// Ten columns, 95 to 104, exactly fit the yyyy-MM-dd pattern. The null-conditional
        /// operators make a null from GetField read as a null date and make a null date pass null
        /// to SetField; otherwise the text is parsed against that exact pattern, and a set writes
        /// the date back in the same pattern.
        /// </summary>
        public DateTime? BLGDTO { get { return GetField(95, 104, true)?.ParseDateExact("yyyy-MM-dd"); } set { SetField(95, 104, value?.ToInvariantCultureString("yyyy-MM-dd"), false); } }

        /// <summary>
        /// Same date handling as BLGDTO, over columns 105 to 114.
        /// </summary>
        public DateTime? FORFDTO { get { return GetField(105, 114, true)?.ParseDateExact("yyyy-MM-dd"); } set { SetField(105, 114, value?.ToInvariantCultureString("yyyy-MM-dd"), false); } }

        public String FORMAT { get { return GetField(115, 116, true); } set { SetField(115, 116, value, false); } }

        public String FILLER3 { get { return GetField(117, 123, true); } set { SetField(117, 123, value, false); } }

        public String LUKKEREF_BA { get { return GetField(124, 125, true); } set { SetField(124, 125, value, false); } }

        public String LUKKEREF_BLGNR { get { return GetField(126, 135, true); } set { SetField(126, 135, value, false); } }

        public String BILAG_TEKST { get { return GetField(136, 181, true); } set { SetField(136, 181, value, false); } }

        public String LINJE_TYPE { get { return GetField(182, 182, true); } set { SetField(182, 182, value, false); } }

        public String FILLER4 { get { return GetField(183, 186, true); } set { SetField(183, 186, value, false); } }

        public String KTO { get { return GetField(187, 190, true); } set { SetField(187, 190, value, false); } }

        public String AVD { get { return GetField(191, 193, true); } set { SetField(191, 193, value, false); } }

        public String PROD { get { return GetField(194, 196, true); } set { SetField(194, 196, value, false); } }

        public String RESKNR { get { return GetField(197, 203, true); } set { SetField(197, 203, value, false); } }

        public String MK_GRUPPE { get { return GetField(204, 204, true); } set { SetField(204, 204, value, false); } }

        public String MK2 { get { return GetField(205, 205, true); } set { SetField(205, 205, value, false); } }

        /// <summary>
        /// The line stores the amount with a comma as decimal separator, so the getter swaps commas
        /// for periods before parsing with the invariant culture: 1234,50 becomes 1234.50 and reads
        /// as 1234.50. The setter does the reverse, formatting the value with the invariant culture
        /// and then turning its period into a comma, so 1234.5 is written as 1234,5 in columns 206
        /// to 220. Unlike the dates, the value is not nullable and a set always writes text.
        /// </summary>
        public Decimal BLP { get { return GetField(206, 220, true).Replace(",", ".").ToDecimal(CultureInfo.InvariantCulture); } set { SetField(206, 220, value.ToInvariantCultureString().Replace(".", ","), false); } }

        /// <summary>
        /// Same comma and period translation as BLP, over the fifteen columns 221 to 235.
        /// </summary>
        public Decimal MENGDE { get { return GetField(221, 235, true).Replace(",", ".").ToDecimal(CultureInfo.InvariantCulture); } set { SetField(221, 235, value.ToInvariantCultureString().Replace(".", ","), false); } }

        public String FORD_FOM { get { return GetField(236, 237, true); } set { SetField(236, 237, value, false); } }

        public String FORD_ANT_MND { get { return GetField(238, 239, true); } set { SetField(238, 239, value, false); } }

        public String LJ_TEKST { get { return GetField(240, 269, true); } set { SetField(240, 269, value, false); } }

        public String SD_PMP_KD { get { return GetField(270, 270, true); } set { SetField(270, 270, value, false); } }

        public String TEKST_KD { get { return GetField(271, 271, true); } set { SetField(271, 271, value, false); } }

        public String FILLER6 { get { return GetField(272, 277, true); } set { SetField(272, 277, value, false); } }

        public String LEV_REFNR { get { return GetField(278, 287, true); } set { SetField(278, 287, value, false); } }

        public String LEV_NAVN { get { return GetField(288, 317, true); } set { SetField(288, 317, value, false); } }

        public String SAP_BA { get { return GetField(318, 319, true); } set { SetField(318, 319, value, false); } }

        public String SAP_BLGNR { get { return GetField(320, 328, true); } set { SetField(320, 328, value, false); } }

        public String SAP_KONTO { get { return GetField(329, 334, true); } set { SetField(329, 334, value, false); } }

        public String SAP_AVD { get { return GetField(335, 340, true); } set { SetField(335, 340, value, false); } }

        public String SAP_PROD { get { return GetField(341, 346, true); } set { SetField(341, 346, value, false); } }

        public String SAP_PROSJEKT { get { return GetField(347, 354, true); } set { SetField(347, 354, value, false); } }

        public String SAP_RESKNR { get { return GetField(355, 363, true); } set { SetField(355, 363, value, false); } }

        public String SAP_MVA { get { return GetField(364, 365, true); } set { SetField(364, 365, value, false); } }

        public String KID_FNR { get { return GetField(366, 368, true); } set { SetField(366, 368, value, false); } }

        public String KID_RESKNR { get { return GetField(369, 375, true); } set { SetField(369, 375, value, false); } }

        public String KID_FAKTNR { get { return GetField(376, 382, true); } set { SetField(376, 382, value, false); } }

        public String KID_SCD { get { return GetField(383, 383, true); } set { SetField(383, 383, value, false); } }

        public String KID_FILLER { get { return GetField(384, 390, true); } set { SetField(384, 390, value, false); } }

        public String KUNDE_LEV_KD { get { return GetField(391, 391, true); } set { SetField(391, 391, value, false); } }

        public String VALUTA { get { return GetField(392, 396, true); } set { SetField(392, 396, value, false); } }

        public String MVAFRI_KD { get { return GetField(397, 397, true); } set { SetField(397, 397, value, false); } }

        /// <summary>
        /// KURS uses the same comma and period translation as BLP, but over fourteen columns, 398
        /// to 411.
        /// </summary>
        public Decimal KURS { get { return GetField(398, 411, true).Replace(",", ".").ToDecimal(CultureInfo.InvariantCulture); } set { SetField(398, 411, value.ToInvariantCultureString().Replace(".", ","), false); } }

        public String MENGDE_ENHET { get { return GetField(412, 414, true); } set { SetField(412, 414, value, false); } }

        public String REF_CHASSNR { get { return GetField(415, 432, true); } set { SetField(415, 432, value, false); } }

        public String REF_ORDREAAR { get { return GetField(433, 442, true); } set { SetField(433, 442, value, false); } }

        public String ORDRENR { get { return GetField(443, 446, true); } set { SetField(443, 446, value, false); } }

        public String TEKSTKODE { get { return GetField(447, 455, true); } set { SetField(447, 455, value, false); } }

        /// <summary>
        /// Last mapped field, 167 characters from column 456 to 622; no property reads past column
        /// 622.
        /// </summary>
        public String Filler7 { get { return GetField(456, 622, true); } set { SetField(456, 622, value, false); } }


        /// <summary>
        /// The first three constructors only forward their arguments to RecordBase: the raw line
        /// text, the text with its line number, or a Line object.
        /// </summary>
        public WelvarenMverkMnettRecord(String record) : base(record) { }
        public WelvarenMverkMnettRecord(String record, Int32 lineNumber) : base(record, lineNumber) { }
        public WelvarenMverkMnettRecord(Line line) : base(line) { }
        /// <summary>
        /// An empty record is created by passing 693 to the base constructor, a larger figure than
        /// the last mapped column, 622, so the columns after 622 are not covered by any property
        /// here.
        /// </summary>
        public WelvarenMverkMnettRecord() : base(693) { }
    }
}
