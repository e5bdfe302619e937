/*
 * Lays out a 19-character receivable record. Positions 1 to 3 hold the company number, 4 to 9 the
 * debtor number, and 10 to 19 the amount, each padded on the left with zeros.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Galsarix.Ics.Library;

namespace Galsarix.Ics.FileFormats.VitecAutodata
{
    /// <summary>
    /// > autodata_fordringer_xyz.txt
    /// </summary>
    public class VitecAutoDataAccountsReceivableRecord : RecordBase
    {
        public VitecAutoDataAccountsReceivableRecord() : base(19)
        {
        }

        public string CompanyNumber
        {
            get => GetField(1, 3);
            // A company number of 7 is stored as 007.
            set => SetField(1, 3, value.GetValueOrDefault(string.Empty).PadLeft(3, '0'));
        }

        public string DebtorNumber
        {
            get => GetField(4, 9);
            // A debtor number of 123 is stored as 000123.
            set => SetField(4, 9, value.PadLeft(6, '0'));
        }

        public decimal Amount
        {
            get => GetDecimal(10, 19);
            // The amount uses a comma as the decimal separator, and the minus sign goes in front
            // of the zero padding. For example, 1234.5 becomes 0001234,50 and -12.3 becomes
            // -000012,30, both ten characters long.
            set => SetField(10, 19, (value < 0 ? "-" : "")
                                    + Math.Abs(value).ToString("0.00", NumberFormatInfo.InvariantInfo)
                                        .Replace('.', ',')
                                        .PadLeft(value < 0 ? 9 : 10, '0'));
        }
    }
}
